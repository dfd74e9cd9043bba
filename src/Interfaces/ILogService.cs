/*
 * Logging contract with three pairs of overloads, where each pair takes LogParams with or without
 * an Exception. Log and directLog return nothing, while LogAsync returns a Task whose IResult
 * carries an int.
 */
using LANTEVIA.Libraries.Results;
using System;
using System.Threading.Tasks;

namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface ILogService
    {
        void Log(LogParams logParams);
        void Log(LogParams logParams, Exception ex);
        void directLog(LogParams logParams);
        void directLog(LogParams logParams, Exception ex);
        Task<IResult<int>> LogAsync(LogParams logParams);
        Task<IResult<int>> LogAsync(LogParams logParams, Exception ex);
    }
}
