namespace WELSAREX.Web.SelfHosted.Services.DataUploader
{
    /// <summary>
    /// Загрузчик данных
    /// </summary>
    public interface IDataUploader
    {
        /// <summary>
        /// Выполняет загруку файла на сервер
        /// </summary>
        void Upload();
    }
}
