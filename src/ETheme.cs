/// <summary>
/// The course's look, set on the CourseDescriptor; no code tells the themes apart.
/// </summary>
public enum ETheme
{
}
