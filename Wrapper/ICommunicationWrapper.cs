/*
 * Declares the sync and async Get, Post, Put and Delete calls for callers that depend only on this
 * interface; GetXML is not part of it.
 */
using System.Threading.Tasks;

namespace Wrapper
{
    public interface ICommunicationWrapper
    {
        T Get<T>(string endpoint);
        T Post<T>(string pEndpoint, object pData);
        T Put<T>(string pEndpoint, object pData);
        T Delete<T>(string pEndpoint);
        Task<T> GetAsync<T>(string endpoint);
        Task<T> PostAsync<T>(string pEndpoint, object pData);
        Task<T> PutAsync<T>(string pEndpoint, object pData);
        Task<T> DeleteAsync<T>(string pEndpoint);
    }
}
