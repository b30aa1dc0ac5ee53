namespace WELSAREX.Web.SelfHosted.Helpers.CacheService
{
    /// <summary>
    /// Константы ключей для кэширования
    /// </summary>
    public static class CacheConstants
    {
        /// <summary>
        /// Данные о пользователе (<see cref="UserInfo"/>)
        /// </summary>
        public const string UserInfo = nameof(UserInfo);

        /// <summary>
        /// Id реализации эекмена участника
        /// </summary>
        public const string ParticipantTestId = nameof(ParticipantTestId);

        /// <summary>
        /// Id записи участника в БД
        /// </summary>
        public const string ParticipantId = nameof(ParticipantId);

        /// <summary>
        /// Id записи параллели участника в БД
        /// </summary>
        public const string ParallelId = nameof(ParallelId);

        /// <summary>
        /// Логин, введенный участником
        /// </summary>
        public const string Login = nameof(Login);

        /// <summary>
        /// Id выполняемой участником работы
        /// </summary>
        public const string ExamWorkId = nameof(ExamWorkId);

        /// <summary>
        /// Время до которого запрещены запросы по загрузки работы, для имитации работы КИМа на сервере
        /// </summary>
        public const string ExamWorkPauseTill = nameof(ExamWorkPauseTill);

        /// <summary>
        /// Id втоирчных кодов варианта выполняемого участника
        /// </summary>
        public const string VariantId = nameof(VariantId);

        /// <summary>
        /// Выполняемая участником работа <see cref="Models.SelfHosted.ExamWork"/>
        /// </summary>
        public const string ExamWork = nameof(ExamWork);

        /// <summary>
        /// Состояние настроек экзаменов <see cref="Models.SelfHosted.ExamSetUp"/>
        /// </summary>
        public const string ExamSetUp = nameof(ExamSetUp);
        
        /// <summary>
        /// Состояние настроек экзаменов <see cref="Models.SelfHosted.ExamSetUpRefactored"/>
        /// </summary>
        public const string ExamSetUpRefactored = nameof(ExamSetUpRefactored);

        /// <summary>
        /// Код активации
        /// </summary>
        public const string ActivationCode = nameof(ActivationCode);

        /// <summary>
        /// Идентификатор работника ППЭ
        /// </summary>
        public const string StationWorkerUserId = nameof(StationWorkerUserId);

        /// <summary>
        /// Признак начала сессии
        /// </summary>
        public const string SessionTime = nameof(SessionTime);

        /// <summary>
        /// Kim номер для скачивания работы
        /// </summary>
        public const string KimNumber = nameof(KimNumber);
    }
}
