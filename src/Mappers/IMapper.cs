namespace WELSAREX.Web.SelfHosted.Mappers
{
    /// <summary>
    /// Маппер
    /// </summary>
    /// <typeparam name="TFrom"></typeparam>
    /// <typeparam name="TTo"></typeparam>
    public interface IMapper<in TFrom, out TTo>
    {
        /// <summary>
        /// Метод преобразования
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        TTo Map(TFrom from);
    }
}
