/*
 * Response envelopes for the API. The one- and two-parameter forms only forward to DataResponse,
 * so they keep its Data and Error properties. The five-parameter form carries a page of results
 * with its counts and an error. Every value is set once in a constructor.
 */
using DRAVIRIO.Tickets.API.Models;

namespace DRAVIRIO.Tickets.API.Utils
{
    public class ApiResponse<T> : DataResponse<T>
    {
        public ApiResponse(T data) : base(data)
        {
        }
    }

    public class ApiResponse<T1, T2> : DataResponse<T1, T2>
    {
        public ApiResponse(T1 data, T2 error) : base(data, error)
        {
        }
    }

    /// <summary>
    /// A page of a list: page, total, pages, items and error, in that order.
    /// </summary>
    public class ApiResponse<T1, T2, T3, T4, T5>
    {
        public ApiResponse(T1 page, T2 total, T3 pages, T4 items, T5 error)
        {
            Page = page;
            Total = total;
            Pages = pages;
            Items = items;
            Error = error;
        }

        public T1 Page { get; }
        public T2 Total { get; }
        public T3 Pages { get; }
        public T4 Items { get; }
        public T5 Error { get; }
    }
}
