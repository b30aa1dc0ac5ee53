namespace WELSAREX.Web.SelfHosted.Api
{
    /// <summary>
    /// Результат подтверждения данных об аудитории и посадочном месте участника
    /// </summary>
    public enum AuditoriumAndPlaceValidateResult
    {
        /// <summary>
        /// Все найдено
        /// </summary>
        AllFound = 1,

        /// <summary>
        /// Количество аудиторий не совпадает
        /// </summary>
        NumbersDontMatch = 2,

        /// <summary>
        /// Посадочное место занято
        /// </summary>
        OccupiedByFnotherParticipant = 3,

        /// <summary>
        /// Место не найдено
        /// </summary>
        PlaceDontFound = 4
    }
}
