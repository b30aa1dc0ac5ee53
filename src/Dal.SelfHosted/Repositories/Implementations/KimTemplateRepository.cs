/*
 * Returns the HTML of a KIM text, either alone or joined with the HTML of every ancestor reached
 * through ParentId.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class KimTemplateRepository : IKimTemplateRepository
{
    private readonly IDatabase _db;

    public KimTemplateRepository(IDatabase db)
    {
        _db = db;
    }

    public string GetHtml(int id)
    {
        return _db.QueryFirstOrDefault<string>("SELECT Html FROM kim_HtmlXmlText WHERE Id = @id", new { id });
    }

    /// <summary>
    /// Шаблон вместе с родительскими: их HTML от корневого к самому шаблону; номер в группе — самого шаблона
    /// </summary>
    public HtmlTemplateDto GetHtmlTemplate(int id)
    {
        // The recursive query starts at the requested row with Depth 0 and climbs one ParentId per
        // step. For text 30 with parent 20 and grandparent 10, ordering by Depth descending yields
        // 10, 20, 30.
        var chain = _db.Query<HtmlTemplateDto>(@"
            WITH RECURSIVE chain (Id, ParentId, NumberInGroup, Html, Depth) AS (
                SELECT Id, ParentId, NumberInGroup, Html, 0 FROM kim_HtmlXmlText WHERE Id = @id
                UNION ALL
                SELECT t.Id, t.ParentId, t.NumberInGroup, t.Html, c.Depth + 1 FROM kim_HtmlXmlText t JOIN chain c ON t.Id = c.ParentId)
            SELECT Html, NumberInGroup FROM chain ORDER BY Depth DESC", new { id });
        if (chain.Count == 0)
            return null;

        // Concat joins the rows in that root-first order and treats a NULL Html as empty; Last()
        // is the Depth 0 row, which is the requested text itself.
        return new HtmlTemplateDto { Html = string.Concat(chain.Select(x => x.Html)), NumberInGroup = chain.Last().NumberInGroup };
    }
}
