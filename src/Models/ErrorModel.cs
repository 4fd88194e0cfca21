/*
 * Error payload with a numeric Code and a Message, where NoError returns an instance with Code 0.
 */
namespace DRAVIRIO.Tickets.API.Models
{
    public class ErrorModel
    {        
        public int Code {get;set;}
        public string Message {get;set;}
        public ErrorModel() { }
        /// <summary>
        /// Sets both fields in one call, while the parameterless constructor leaves Code at 0 and
        /// Message null.
        /// </summary>
        public ErrorModel(int code, string message)
        {
            Code = code;
            Message = message;
        }
        public static ErrorModel NoError()
        {
            return new ErrorModel{Code=0,Message=""};
        }
    }
}
