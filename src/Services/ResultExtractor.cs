namespace WELSAREX.Web.SelfHosted.Services
{
    public class ResultExtractor : IResultExtractor
    {
        public byte[] GetResultData(int examWorkId)
        {
            throw new NotImplementedException();
        }
    }
}
