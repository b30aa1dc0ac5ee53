namespace WELSAREX.Models.SelfHosted.SystemFunctions;

/// <summary>
/// Справочная информация по картам: их число и файл, в который выгружается список
/// </summary>
public class MapsSettings
{
    public int Count { get; set; }
    public string ExportPath { get; set; }
}
