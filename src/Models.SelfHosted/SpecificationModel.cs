using System.Xml.Serialization;

namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Спецификация (XML из архива спецификации) по одному предмету: файлы и тексты КИМ, варианты с заданиями, настройки теста
/// </summary>
[XmlRoot("Specification")]
public class SpecificationModel
{
    [XmlAttribute]
    public int SubjectCode { get; set; }

    [XmlElement("Kim_Files", typeof(SpecificationModelKim_Files))]
    [XmlElement("Kim_HtmlXmlText", typeof(SpecificationModelKim_HtmlXmlText))]
    [XmlElement("Variant", typeof(SpecificationModelVariant))]
    [XmlElement("VariantTask", typeof(SpecificationModelVariantTask))]
    [XmlElement("TestSettings", typeof(SpecificationModelTestSettings))]
    public object[] Items { get; set; }
}

/// <summary>
/// Файл задания; содержимое лежит в архиве как files/{Id}
/// </summary>
public class SpecificationModelKim_Files
{
    public int Id { get; set; }
    public string FileName { get; set; }
    public string MimeType { get; set; }
    public int? HtmlTextId { get; set; }

    [XmlIgnore]
    public byte[] Data { get; set; }
}

/// <summary>
/// Текст или шаблон КИМ; ParentId — шаблон, в который он вложен
/// </summary>
public class SpecificationModelKim_HtmlXmlText
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int? NumberInGroup { get; set; }
    public string Html { get; set; }
}

public class SpecificationModelVariant
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class SpecificationModelVariantTask
{
    public int Id { get; set; }
    public int VariantId { get; set; }
    public int Number { get; set; }
    public int HtmlTextId { get; set; }
    public int TaskTypeCode { get; set; }
    public bool IsVoice { get; set; }
    public bool IsFile { get; set; }
    public int? TaskGroupId { get; set; }
    public int? NumberInGroup { get; set; }
    public string KeyText { get; set; }
    public int MaxMark { get; set; }
}

/// <summary>
/// Настройки теста: длительность и время на аудиочасть в минутах
/// </summary>
public class SpecificationModelTestSettings
{
    public int Duration { get; set; }
    public int AudioDuration { get; set; }
    public bool UsesKeyboard { get; set; }
}
