using EasyLink.Core.DomainModel;
using EasyLink.Core.ServiceLayer.Interfaces;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using System;
using LANTEVIA.Libraries.Results;
using System.Text;
using System.Threading.Tasks;
using System.Data.Entity.Validation;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using EasyLink.Core.CQRS;

namespace EasyLink.Core.ServiceLayer.Services
{
    /// <summary>
    /// Writes error entries to the error log table, either on a background task or on the calling
    /// thread.
    /// </summary>
    public class LogService : ILogService
    {
        private string _EasyLinkConnectionString;

        #region variables
        const int _easyLinkCoreLogger = 8;
        const int _easyLink = 1;
        #endregion

        public LogService(string EasyLinkConnectionString)
        {
            _EasyLinkConnectionString = EasyLinkConnectionString;
        }

        #region error
        /// <summary>
        /// log as async task - preferred method
        /// </summary>
        /// <param name="logParams">Logger params</param>
        public void Log(LogParams logParams)
        {
            Exception ex = new Exception(logParams.Message);
            // Fire and forget: the task is never awaited, so the caller gets no result, and a
            // failure in the task is not seen by the caller.
            Task.Run(() => _LogTask(logParams, ex));
        }

        /// <summary>
        /// base class overload to capture and extract inner exceptions and log as async task - preferred method
        /// </summary>
        /// <param name="logParams">Logger params</param>
        /// <param name="ex">Exception to log</param>
        public void Log(LogParams logParams, Exception ex)
        {
            Task.Run(() => _LogTask(logParams, ex));
        }

        /// <summary>
        /// alternative to async tasks - performance hit in user interface
        /// </summary>
        /// <param name="logParams">Logger params</param>
        public void directLog(LogParams logParams)
        {
            Exception ex = new Exception(logParams.Message);
            // Runs on the caller's thread and blocks until the database commit finishes.
            _LogTask(logParams, ex);
        }
        /// <summary>
        /// alternative to async tasks - performance hit in user interface
        /// </summary>
        /// <param name="logParams">Logger params</param>
        /// <param name="ex">Exception to log</param>
        public void directLog(LogParams logParams, Exception ex)
        {
            _LogTask(logParams, ex);
        }

        /// <summary>
        /// log as async task - preferred method
        /// </summary>
        /// <param name="logParams">Logger params</param>
        public async Task<IResult<int>> LogAsync(LogParams logParams)
        {
            Exception ex = new Exception(logParams.Message);
            // Awaiting lets the caller see the IResult from _writeLog. _writeLog does not rethrow
            // save failures.
            return await Task.Run(() => _LogTask(logParams, ex));
        }

        /// <summary>
        /// base class overload to capture and extract inner exceptions and log as async task - preferred method
        /// </summary>
        /// <param name="logParams">Logger params</param>
        /// <param name="ex">Exception to log</param>
        public async Task<IResult<int>> LogAsync(LogParams logParams, Exception ex)
        {
            return await Task.Run(() => _LogTask(logParams, ex));
        }

        private IResult<int> _LogTask(LogParams logParams, Exception ex)
        {
            // A validation exception passed as Exception still gets its validation details.
            if (ex is DbEntityValidationException dbEx)
                return _LogTask(logParams, dbEx);
            StringBuilder sb = new StringBuilder();
            sb.Append(_extractMessage(ex));
            return _writeLog(logParams, sb.ToString());
        }

        /// <summary>
        /// Adds each entity's property validation errors after the message chain.
        /// </summary>
        private IResult<int> _LogTask(LogParams logParams, DbEntityValidationException ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_extractMessage(ex));
            try
            {
                // Any failure while appending validation details is swallowed, so the message
                // chain still gets logged.
                sb.Append(_extractDBValErrors(ex));
            }
            catch { }
            return _writeLog(logParams, sb.ToString());
        }

        /// <summary>
        /// Never throws to the consumer. If the first save fails, it tries a second save carrying
        /// only the failure reason. If that also fails, the returned result is the initial empty
        /// one.
        /// </summary>
        private IResult<int> _writeLog(LogParams lp, string msg)
        {
            IResult<int> result = new Result<int>();

            DALDEFENErrorLog entry = new DALDEFENErrorLog()
            {
                AuthenticationError = lp.AuthenticationError,
                DALDEFENApplicationID = lp.DALDEFENApplicationID,
                ErrorMessage = msg,
                InsertedDate = DateTime.Now,
                JobID = lp.JobID,
                SessionID = lp.SessionID,
                UserID = lp.UserID
            };
            try
            {
                result = _save(entry);
            }
            catch (Exception ex)
            {
                // first try to log exception message explaining why logging failed
                try
                {
                    entry.ErrorMessage = "[logfailed] " + _extractMessage(ex);
                    // Context fields are cleared on the fallback entry, since bad values there may
                    // be what made the first save fail.
                    entry.DALDEFENApplicationID = _easyLink; // log directly to EasyLink
                    entry.AuthenticationError = false;
                    entry.JobID = null;
                    entry.SessionID = null;
                    entry.UserID = null;
                    result = _save(entry);
                }
                // dont nest exceptions, it leads to chaos
                catch (Exception fex)
                {
                    // could not save exception
                    string dontCare = fex.Message;
                }
            }
            // this method does not return the error message because the logging exception should not occur to consumer
            return result;
        }

        /// <summary>
        /// Each save opens and commits its own unit of work and writer, so background log tasks
        /// running at once share no context.
        /// </summary>
        private IResult<int> _save(DALDEFENErrorLog e)
        {
            IResult<int> result;
            using (var uow = new CoreUnitOfWork(_EasyLinkConnectionString))
            {
                using (var errorWriter = new Writer<DALDEFENErrorLog>(new Repository<DALDEFENErrorLog>(uow)))
                {
                    errorWriter.Add(e);
                    result = errorWriter.UnitOfWork.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Joins the messages of the exception and all nested inner exceptions, outermost first,
        /// with no separator. For example, "A" wrapping "B" gives "AB".
        /// </summary>
        private string _extractMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            bool keeprunning = true;

            sb.Append(ex.Message);
            while (keeprunning)
            {
                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    sb.Append(ex.Message);
                }
                else
                {
                    keeprunning = false;
                }
            }
            return sb.ToString();
        }

        private string _extractDBValErrors(DbEntityValidationException ex)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // One header per invalid entity, followed by its property errors. Pieces are
                // concatenated with no separators.
                foreach (var result in ex.EntityValidationErrors)
                {
                    sb.Append(string.Format("Entity of type {0} in state {1} has the following validation errors:",
                        result.Entry.Entity.GetType().Name, result.Entry.State));
                    foreach (var error in result.ValidationErrors)
                    {
                        sb.Append(error.PropertyName + " - " + error.ErrorMessage);
                    }
                }
            }
            // unable to extract error message - dont want to throw exception for a single issue
            catch (Exception nex)
            {
                sb.Append("could not extract error message (logger): " + nex.Message);
            }
            return sb.ToString();
        }
        #endregion

    }
}
