using System;

namespace AppLimit.CloudComputing.SharpBox.Exceptions
{
    /// <summary>
    /// The exception of the library. Its message is the text of its error code in the language
    /// SharpBoxLocalizationHelper has set when the message is read, followed by the given detail.
    /// </summary>
    public class SharpBoxException : Exception
    {
        private readonly string _detail;
        private readonly object[] _args;

        public SharpBoxErrorCodes ErrorCode { get; private set; }

        public SharpBoxException(SharpBoxErrorCodes errorCode)
            : this(errorCode, null, null, new string[0])
        {
        }

        public SharpBoxException(SharpBoxErrorCodes errorCode, string message)
            : this(errorCode, message, null, new string[0])
        {
        }

        public SharpBoxException(SharpBoxErrorCodes errorCode, string message, object arg)
            : base(message)
        {
            ErrorCode = errorCode;
            _detail = message;
            _args = new[] { arg };
        }

        public SharpBoxException(SharpBoxErrorCodes errorCode, Exception innerException, params string[] args)
            : this(errorCode, null, innerException, args)
        {
        }

        public SharpBoxException(SharpBoxErrorCodes errorCode, string message, Exception innerException, params string[] args)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            _detail = message;
            _args = args ?? new string[0];
        }

        public override string Message
        {
            get
            {
                // Codes without a message show their name; a message with more placeholders than
                // arguments is shown unformatted.
                var text = SharpBoxLocalizationHelper.GetString(ErrorCode.ToString()) ?? ErrorCode.ToString();
                try
                {
                    text = string.Format(text, _args);
                }
                catch (FormatException)
                {
                }
                return string.IsNullOrEmpty(_detail) ? text : text + " " + _detail;
            }
        }
    }
}
