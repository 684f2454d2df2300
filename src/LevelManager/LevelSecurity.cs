namespace LevelManager
{
    /// <summary>Level rights; the change-request code only creates it.</summary>
    public class LevelSecurity
    {
        public LevelSecurity(ref Shared.Tools roTools)
        {
        }
    }
}
