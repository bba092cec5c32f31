/// <summary>
/// Holds one listed recording's name, size, length and creation date as display-ready strings.
/// </summary>
public class Record
{
    public string Name { get; set; }
    public string Size { get; set; }
    public string Length { get; set; }
    public string CreationDate { get; set; }
}
