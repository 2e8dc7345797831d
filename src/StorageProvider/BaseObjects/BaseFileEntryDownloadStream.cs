/*
 * Wraps a downloaded content stream as a forward-only, read-only stream. Reads pass straight
 * through, while seeking and writing throw NotSupportedException. Disposing it disposes the
 * content stream first, then pops and disposes each object pushed on _DisposableObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects
{
    /// <summary>
    /// Read-only stream over a downloaded file's content. A seekable content stream is read from
    /// its start; the objects in _DisposableObjects are disposed with the stream, last pushed first.
    /// </summary>
    public class BaseFileEntryDownloadStream : Stream
    {
        private readonly Stream _baseStream;
        private readonly ICloudFileSystemEntry _entry;

        /// <summary>
        /// Public so that callers can push objects that must live as long as the stream; the last
        /// object pushed is disposed first.
        /// </summary>
        public Stack<IDisposable> _DisposableObjects = new Stack<IDisposable>();

        public BaseFileEntryDownloadStream(Stream baseStream, ICloudFileSystemEntry entry)
        {
            _baseStream = baseStream;
            _entry = entry;
            if (_baseStream.CanSeek)
            {
                // A seekable source is rewound, so reading starts at its first byte even if it was
                // just written to.
                _baseStream.Position = 0;
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            // Reports false even when the source can seek, which matches Seek and the Position
            // setter throwing.
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            // A seekable source reports its own length; otherwise the entry's Length is given,
            // e.g. a non-seekable source for a 1024-byte file reports 1024.
            get { return _baseStream.CanSeek ? _baseStream.Length : _entry.Length; }
        }

        public override long Position
        {
            get { return _baseStream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _baseStream.Read(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _baseStream.Dispose();
                while (_DisposableObjects.Count > 0)
                {
                    _DisposableObjects.Pop().Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
