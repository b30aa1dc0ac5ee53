/*
 * Returns one task of an exam work, optionally with its classifiers, converted by the injected
 * mapper into the view model the client renders. There is no class-level route, so the action's
 * route template is the full path. A task the repository cannot find raises a plain Exception,
 * which surfaces as a server error rather than a 404.
 */
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Web.SelfHosted.Mappers;
using System;

namespace WELSAREX.Web.SelfHosted.Api
{
    public class TaskController : Controller
    {
        private readonly ITaskRepository _repository;
        private readonly IMapper<TaskAnswer, TaskAnswerViewModel> _taskMapper;

        public TaskController(ITaskRepository repository, IMapper<TaskAnswer, TaskAnswerViewModel> taskMapper)
        {
            _repository = repository;
            _taskMapper = taskMapper;
        }

        [HttpGet]
        [Route("api/task/{examWorkId:int}/{variantTaskId:int}")]
        public TaskAnswerViewModel Get(int examWorkId, int variantTaskId, bool withClassifiers = false)
        {
            // GetTask takes variantTaskId first, the reverse of the route order. withClassifiers
            // comes from the query string and defaults to false.
            var task = _repository.GetTask(variantTaskId, examWorkId, withClassifiers);

            if (task == null)
                throw new Exception("task not found");

            var taskVM = _taskMapper.Map(task);
            return taskVM;
        }
        
    }
}
