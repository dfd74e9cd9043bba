using EasyLink.Core.DTO;

namespace EasyLink.Mappers
{
    public class dtoMapper
    {
        /// <summary>
        /// Copies the errors of one result onto another; a key already there takes the new text.
        /// </summary>
        public void mapErrors(Base from, Base to)
        {
            foreach (var error in from.ErrorMessages)
            {
                to.ErrorMessages[error.Key] = error.Value;
            }
        }
    }
}

namespace EasyLinkGlobals
{
    /// <summary>
    /// A key and value pair, such as a user id and token.
    /// </summary>
    public class EasyLinkKVP<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
