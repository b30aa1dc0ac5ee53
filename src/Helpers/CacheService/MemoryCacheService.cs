/*
 * Keeps the exam session's values, such as participant, exam work, variant and set-up state, in
 * the process memory cache under fixed keys. Typed getters and setters wrap Get and Set, and an
 * unset value reads as the type's default. User info, KIM number and session time go through Cache
 * instead, which falls back to the database when nothing was set. Clear removes every key declared
 * in CacheConstants.
 */
using Microsoft.Extensions.Caching.Memory;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Web.SelfHosted.Helpers.CacheService
{
    /// <summary>
    /// Значения хранятся в общем кэше процесса под ключами <see cref="CacheConstants"/>: станция обслуживает одно место.
    /// </summary>
    public class MemoryCacheService : IMemoryCacheService
    {
        private readonly IMemoryCache _cache;
        private readonly IUserInfoRepository _userInfoRepository;
        private readonly IExamTestRepository _examTestRepository;

        public MemoryCacheService(IMemoryCache cache, IUserInfoRepository userInfoRepository, IExamTestRepository examTestRepository)
        {
            _cache = cache;
            _userInfoRepository = userInfoRepository;
            _examTestRepository = examTestRepository;
        }

        /// <summary>
        /// Goes through Cache, so without a set value it is read from the database on every call,
        /// as are GetKimNumber and GetSessionTime.
        /// </summary>
        public UserInfo GetUserInfo() => (UserInfo)Cache(CacheConstants.UserInfo);

        public int? GetParticipantTestId() => Get<int?>(CacheConstants.ParticipantTestId);

        /// <summary>
        /// Stores a boxed int that Get&lt;int?&gt; can unbox, so SetParticipantTestId(5) reads back
        /// as 5, while reading that key as long? would throw InvalidCastException.
        /// </summary>
        public void SetParticipantTestId(int participantTestId) => Set(CacheConstants.ParticipantTestId, participantTestId);

        public int? GetParticipantId() => Get<int?>(CacheConstants.ParticipantId);

        public void SetParticipantId(int participantId) => Set(CacheConstants.ParticipantId, participantId);

        public int? GetParallelId() => Get<int?>(CacheConstants.ParallelId);

        public void SetParallelId(int parallelId) => Set(CacheConstants.ParallelId, parallelId);

        public string GetLogin() => Get<string>(CacheConstants.Login);

        public void SetLogin(string login) => Set(CacheConstants.Login, login);

        public Guid? GetStationWorkerUserId() => Get<Guid?>(CacheConstants.StationWorkerUserId);

        /// <summary>
        /// Guid.Parse throws FormatException for a non-GUID string, and storing a Guid lets
        /// GetStationWorkerUserId read it as Guid?.
        /// </summary>
        public void SetStationWorkerUserId(string stationWorkerId) => Set(CacheConstants.StationWorkerUserId, Guid.Parse(stationWorkerId));

        public string GetActivationCode() => Get<string>(CacheConstants.ActivationCode);

        public void SetActivationCode(string activationCode) => Set(CacheConstants.ActivationCode, activationCode);

        public long? GetExamWorkId() => Get<long?>(CacheConstants.ExamWorkId);

        public void SetExamWorkId(long? examWorkId) => Set(CacheConstants.ExamWorkId, examWorkId);

        public DateTime? GetExamWorkPauseTill() => Get<DateTime?>(CacheConstants.ExamWorkPauseTill);

        public void SetExamWorkPauseTill(DateTime? tillDateTime) => Set(CacheConstants.ExamWorkPauseTill, tillDateTime);

        public long? GetVariantId() => Get<long?>(CacheConstants.VariantId);

        public void SetVariantId(long? variantId) => Set(CacheConstants.VariantId, variantId);

        public ExamWork GetExamWork() => Get<ExamWork>(CacheConstants.ExamWork);

        public void SetExamWork(ExamWork examWork) => Set(CacheConstants.ExamWork, examWork);

        public ExamSetUp GetExamSetUpState() => Get<ExamSetUp>(CacheConstants.ExamSetUp);

        public ExamSetUpRefactored GetExamSetUpStateRefactored() => Get<ExamSetUpRefactored>(CacheConstants.ExamSetUpRefactored);

        public void SetExamSetUpState(ExamSetUp state) => Set(CacheConstants.ExamSetUp, state);

        public void SetExamSetUpStateRefactored(ExamSetUpRefactored state) => Set(CacheConstants.ExamSetUpRefactored, state);

        public string GetKimNumber() => (string)Cache(CacheConstants.KimNumber);

        public void SetKimNumber(string kimNumber) => Set(CacheConstants.KimNumber, kimNumber);

        public DateTime? GetSessionTime() => (DateTime?)Cache(CacheConstants.SessionTime);

        /// <summary>
        /// An absent key gives default(T), while a stored value of another type makes the cast
        /// throw.
        /// </summary>
        public T Get<T>(string key) => _cache.TryGetValue(key, out var value) ? (T)value : default;

        /// <summary>
        /// No expiration is set, so a value stays until it is overwritten or removed.
        /// </summary>
        public void Set(string key, object value) => _cache.Set(key, value);

        /// <summary>
        /// Значение, заданное через Set, из кэша; иначе данные участника, сидящего сейчас на месте активного подготовленного
        /// экзамена, его номер КИМ и начало сессии читаются из БД при каждом обращении: место может смениться.
        /// </summary>
        public object Cache(string key)
        {
            // A value set earlier wins, so setting one of these keys also stops its database
            // fallback.
            if (_cache.TryGetValue(key, out var value))
                return value;

            // The fallback result is returned without being stored, and any other key gives null.
            return key switch
            {
                CacheConstants.UserInfo => _userInfoRepository.GetActiveUserInfo(),
                CacheConstants.KimNumber => _userInfoRepository.GetKimNumberByPreparedExamId(_userInfoRepository.GetActivePreparedExamId()),
                CacheConstants.SessionTime => _examTestRepository.GetActiveExamStarted()?.ExamStarted,
                _ => null
            };
        }

        public void Clear()
        {
            // Only keys declared as CacheConstants fields are removed, so a value stored through
            // Set under another key survives.
            foreach (var field in typeof(CacheConstants).GetFields())
            {
                _cache.Remove(field.GetValue(null));
            }
        }
    }
}
