using System;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Web.SelfHosted.Helpers.CacheService
{
    /// <summary>
    /// Сервис для работы с кэшем
    /// </summary>
    public interface IMemoryCacheService
    {
        /// <summary>
        /// Get <see cref="UserInfo"/>
        /// </summary>
        /// <returns></returns>
        UserInfo GetUserInfo();

        /// <summary>
        /// Get participantTestId
        /// </summary>
        /// <returns><see cref="int"/></returns>
        int? GetParticipantTestId();

        /// <summary>
        /// Set participantTestId
        /// </summary>
        /// <param name="participantTestId"></param>
        void SetParticipantTestId(int participantTestId);
        
        /// <summary>
        /// Get participantId <see cref="int"/>
        /// </summary>
        /// <returns></returns>
        int? GetParticipantId();
        
        /// <summary>
        /// Set participantId
        /// </summary>
        /// <param name="participantId"></param>
        void SetParticipantId(int participantId);
        
        /// <summary>
        /// Get parallelId <see cref="int"/>
        /// </summary>
        /// <returns></returns>
        int? GetParallelId();
        
        /// <summary>
        /// Set parallelId
        /// </summary>
        /// <param name="parallelId"></param>
        void SetParallelId(int parallelId);

        /// <summary>
        /// Get login
        /// </summary>
        /// <returns></returns>
        string GetLogin();

        /// <summary>
        /// Set login
        /// </summary>
        /// <param name="login"></param>
        void SetLogin(string login);
        
        /// <summary>
        /// Get stationWorkerId
        /// </summary>
        /// <returns><see cref="Guid"/></returns>
        Guid? GetStationWorkerUserId();

        /// <summary>
        /// Set stationWorkerId
        /// </summary>
        /// <param name="stationWorkerId"></param>
        void SetStationWorkerUserId(string stationWorkerId);
        
        /// <summary>
        /// Get activationCode
        /// </summary>
        /// <returns></returns>
        string GetActivationCode();

        /// <summary>
        /// Set activationCode
        /// </summary>
        /// <param name="activationCode"></param>
        void SetActivationCode(string activationCode);

        /// <summary>
        /// Get examWorkId
        /// </summary>
        /// <returns><see cref="long"/></returns>
        long? GetExamWorkId();
        
        /// <summary>
        /// Set examWorkId
        /// </summary>
        /// <param name="examWorkId"></param>
        void SetExamWorkId(long? examWorkId);
        
        /// <summary>
        /// Get examWorkPauseTill
        /// </summary>
        /// <returns><see cref="DateTime"/></returns>
        DateTime? GetExamWorkPauseTill();
        
        /// <summary>
        /// Set examWorkPauseTill
        /// </summary>
        /// <param name="tillDateTime"></param>
        void SetExamWorkPauseTill(DateTime? tillDateTime);

        /// <summary>
        /// Get variantId
        /// </summary>
        /// <returns><see cref="long"/></returns>
        long? GetVariantId();
        
        /// <summary>
        /// Set variantId
        /// </summary>
        /// <param name="variantId"></param>
        void SetVariantId(long? variantId);

        /// <summary>
        /// Get examWork
        /// </summary>
        /// <returns><see cref="ExamWork"/></returns>
        ExamWork GetExamWork();
        
        /// <summary>
        /// Set examWork
        /// </summary>
        /// <param name="examWork"></param>
        void SetExamWork(ExamWork examWork);

        /// <summary>
        /// Get ExamSetUpState
        /// </summary>
        /// <returns></returns>
        ExamSetUp GetExamSetUpState();
        /// <summary>
        /// Reads the setup state kept under its own cache key, separate from the one
        /// GetExamSetUpState reads; updating one leaves the other unchanged.
        /// </summary>
        public ExamSetUpRefactored GetExamSetUpStateRefactored();

        /// <summary>
        /// Set ExamSetUpState
        /// </summary>
        /// <param name="state"></param>
        void SetExamSetUpState(ExamSetUp state);
        /// <summary>
        /// Writes only the refactored setup key, so callers that need both states current must also
        /// call SetExamSetUpState.
        /// </summary>
        void SetExamSetUpStateRefactored(ExamSetUpRefactored state);

        /// <summary>
        /// Get kimNumber
        /// </summary>
        /// <returns></returns>
        string GetKimNumber();
        
        /// <summary>
        /// Set kimNumber
        /// </summary>
        /// <param name="kimNumber"></param>
        void SetKimNumber(string kimNumber);

        /// <summary>
        /// Get игнорируя конкретный кэш
        /// </summary>
        /// <typeparam name="T">Тип возвращаемого объекта</typeparam>
        /// <param name="key">Ключ</param>
        /// <returns>Значение из кэша</returns>
        T Get<T>(string key);

        /// <summary>
        /// Add в кэш
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение по указанному ключу</param>
        void Set(string key, object value);

        /// <summary>
        /// Использовать кэш
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns>Значение из кэша по указанному ключу или null</returns>
        /// <remarks>Идемпотентная операция</remarks>
        object Cache(string key);

        /// <summary>
        /// Очищает кэш
        /// </summary>
        void Clear();

        /// <summary>
        /// Get sessionTime
        /// </summary>
        /// <returns><see cref="DateTime"/></returns>
        DateTime? GetSessionTime();
    }
}
