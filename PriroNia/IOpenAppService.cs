/*
 * Contract for launching a URI given as a string, with an asynchronous boolean result.
 */
using System.Threading.Tasks;

namespace PriroNia
{
    public interface IOpenAppService
    {
        Task<bool> Launch(string stringUri);
    }
}
