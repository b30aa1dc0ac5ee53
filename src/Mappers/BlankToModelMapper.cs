/*
 * Copies a Blank entity's type id, blank number and file id into a new BlankModel, and any other
 * BlankModel members keep their default values.
 */
using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Web.SelfHosted.Mappers
{
    public class BlankToModelMapper : IMapper<Blank, BlankModel>
    {
        public BlankModel Map(Blank from)
        {
            return new BlankModel
            {
                BlankTypeId = from.BlankTypeId,
                BlankNumber = from.BlankNumber,
                FileId = from.FileId
            };
        }
    }
}
