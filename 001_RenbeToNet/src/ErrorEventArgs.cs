using System;

namespace RenbeTo.Net
{
    /// <summary>
    /// Kind of error the model reports.
    /// </summary>
    public enum ErrorID
    {
        Unknown,
        SnapError,
        IOError,
        UnknownImageFormat,
        DNGFormatError
    }

    /// <summary>
    /// Arguments of MainViewModel.Error.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for an error of the given kind and its cause.
        /// </summary>
        public ErrorEventArgs(ErrorID id, Exception exception)
        {
            ID = id;
            Exception = exception;
        }

        /// <summary>
        /// Kind of the error.
        /// </summary>
        public ErrorID ID { get; private set; }

        /// <summary>
        /// The exception that caused it.
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
