/*
 * Generic wrappers that carry a result, alone or paired with an error value, each set once through
 * the constructor and read-only afterwards.
 */
namespace DRAVIRIO.Tickets.API.Models
{
    public class DataResponse<T>
    {
        public DataResponse(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    public class DataResponse<T, TError>
    {
        public DataResponse(T data, TError error)
        {
            Data = data;
            Error = error;
        }

        public T Data { get; }
        public TError Error { get; }
    }
}
