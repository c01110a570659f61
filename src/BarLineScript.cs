/// <summary>
/// Inherits all NoteScript behaviour unchanged and adds no members or overrides of its own.
/// </summary>
public class BarLineScript : NoteScript
{

}
