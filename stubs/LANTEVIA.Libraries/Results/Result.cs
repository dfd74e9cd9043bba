// Part of the stand-in for the company's shared LANTEVIA.Libraries, written from what the service layer calls.
using System;
using System.Collections.Generic;
using LANTEVIA.Libraries.Messages;

namespace LANTEVIA.Libraries.Results
{
    public interface IResult<T>
    {
        /// <summary>
        /// True while no error has been added.
        /// </summary>
        bool Succeed { get; }
        T Return { get; set; }
        IList<ErrorMessage> ErrorMessages { get; }
        void AddErrorMessage(string message);
        void AddErrorMessage(string message, Exception ex);
        void AddErrorMessage(ErrorMessage message);
    }

    public class Result<T> : IResult<T>
    {
        public bool Succeed { get { return ErrorMessages.Count == 0; } }
        public T Return { get; set; }
        public IList<ErrorMessage> ErrorMessages { get; } = new List<ErrorMessage>();

        public Result<T> SetReturnValue(T value)
        {
            Return = value;
            return this;
        }

        public void AddErrorMessage(string message)
        {
            AddErrorMessage(new ErrorMessage(message));
        }

        public void AddErrorMessage(string message, Exception ex)
        {
            AddErrorMessage(new ErrorMessage(message, ex));
        }

        public void AddErrorMessage(ErrorMessage message)
        {
            ErrorMessages.Add(message);
        }
    }

    public interface IListResult<T> : IResult<List<T>>
    {
    }

    public class ListResult<T> : Result<List<T>>, IListResult<T>
    {
    }
}
