/*
 * Declares a single Run call that stores a specification model for the given exam date.
 */
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Сохранение спецификации
/// </summary>
public interface ISpecificationUploadRepository
{
    void Run(SpecificationModel model, DateTime examDate);
}
