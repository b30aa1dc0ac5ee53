/*
 * Maps Guid for Dapper: a parameter gets the Guid's string form, and a read value is parsed from
 * its string form. Register replaces Dapper's built-in Guid and Guid? mappings with this handler.
 */
using System.Data;
using Dapper;

namespace WELSAREX.Dal.SelfHosted.Configuration;

/// <summary>
/// Guid хранится в SQLite текстом
/// </summary>
public class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
{
    public static void Register()
    {
        SqlMapper.RemoveTypeMap(typeof(Guid));
        SqlMapper.RemoveTypeMap(typeof(Guid?));
        SqlMapper.AddTypeHandler(new GuidTypeHandler());
    }

    public override void SetValue(IDbDataParameter parameter, Guid value)
    {
        parameter.Value = value.ToString();
    }

    public override Guid Parse(object value)
    {
        // A value that is not a Guid string throws FormatException.
        return Guid.Parse(value.ToString());
    }
}
