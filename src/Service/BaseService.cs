using DRAVIRIO.Tickets.API.Models;

namespace DRAVIRIO.Tickets.API.Service
{
    /// <summary>
    /// Holds the last error of a service call; ErrorModel.NoError() when there is none.
    /// </summary>
    public class BaseService
    {
        public ErrorModel LastError { get; private set; } = ErrorModel.NoError();

        public void ClearErrors()
        {
            LastError = ErrorModel.NoError();
        }

        public void SetError(int code, string message)
        {
            LastError = new ErrorModel(code, message);
        }

        public bool HasErrors()
        {
            return LastError.Code != 0;
        }
    }
}
