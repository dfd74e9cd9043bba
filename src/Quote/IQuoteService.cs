/*
 * Contract with one method that takes a client company ID and returns the quotes as a single
 * string.
 */
namespace EasyLink.Core.ServiceLayer.Quote
{
    public interface IQuoteService
    {
        string GetQuotesFromEmail(int clientCompanyId);
    }
}
