/*
 * Reads one pl_ParticipantTests row by Id, with its participant, schedule and KIM number.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models.KogeDto;
using WELSAREX.Dal.SelfHosted.Repositories.pl;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class PlParticipantTestsRepository : IPlParticipantTestsRepository
{
    private readonly IDatabase _db;

    public PlParticipantTestsRepository(IDatabase db)
    {
        _db = db;
    }

    public pl_ParticipantTests Get(int id)
    {
        // The columns come back under their table names, SheduleId included.
        return _db.QueryFirstOrDefault<pl_ParticipantTests>("SELECT Id, ParticipantId, SheduleId, KimNumber FROM pl_ParticipantTests WHERE Id = @id",
            new { id });
    }
}
