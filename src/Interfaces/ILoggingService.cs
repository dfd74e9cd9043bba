/*
 * Logging contract whose methods all take one LogParams bag; its user, session and job IDs are
 * nullable, while the application ID and the authentication flag always carry a value.
 */
namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface ILoggingService
    {
        void LogErrorProcessAndEmail(LogParams lp);
        void LogErrorAndEmail(LogParams lp);
        void LogError(LogParams lp);
        void LogAuthenticationError(LogParams lp);
        void LogInformation(LogParams lp);
    }

    public class LogParams
    {
        public string Message { get; set; }
        public int? UserID { get; set; }
        public int? SessionID { get; set; }
        public int DALDEFENApplicationID { get; set; }
        public int? JobID { get; set; }
        public bool AuthenticationError { get; set; }

    }
}
