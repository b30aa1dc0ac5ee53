/*
 * Quartz job whose every run asks the exam test repository to decrease exam durations, with
 * overlapping runs of it disallowed.
 */
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using Quartz;
using System.Threading.Tasks;

namespace WELSAREX.Web.SelfHosted.Jobs
{
    [DisallowConcurrentExecution]
    public class ExamDurationJob : IJob
    {
        private IExamTestRepository _examTestRepository;
        public ExamDurationJob(IExamTestRepository examTestRepository)
        {
            _examTestRepository = examTestRepository;
        }
     
        public Task Execute(IJobExecutionContext context)
        {
            _examTestRepository.DecreaseExamDuration();

            // The repository call is synchronous, so an already completed task is returned.
            return Task.FromResult(0);
        }
    }
}
