namespace WELSAREX.Web.SelfHosted.Services
{
    /// <summary>
    /// Интерфейс для распаковщика бланков
    /// </summary>
    public interface IResultExtractor
    {
        /// <summary>
        /// Извлекает архив с результатом по  ExamWorkId
        /// </summary>
        /// <param name="examWorkId"></param>
        /// <returns>Архив bpf для участников загрузчика БСА</returns>
        byte[] GetResultData(int examWorkId);
    }
}
