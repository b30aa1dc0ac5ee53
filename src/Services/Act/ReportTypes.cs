namespace WELSAREX.Web.SelfHosted.Services.Act
{
    /// <summary>
    /// Типы отчетов
    /// </summary>
    public enum ReportTypes
    {
        /// <summary>
        /// Акт выдачи КИМ
        /// </summary>
        KogeAct = 1
    }
}
