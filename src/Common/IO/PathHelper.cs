namespace AppLimit.CloudComputing.SharpBox.Common.IO
{
    /// <summary>
    /// Remote paths, which always use "/"
    /// </summary>
    public static class PathHelper
    {
        public static string Combine(string left, string right)
        {
            return left.TrimEnd('/') + "/" + right.TrimStart('/');
        }
    }
}
