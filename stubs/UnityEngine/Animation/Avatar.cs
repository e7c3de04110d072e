/* Stand-in for Unity's Avatar: a humanoid description built for an animated skeleton. */
namespace UnityEngine
{
    public class Avatar : Object
    {
        internal Avatar(HumanDescription humanDescription, bool isValid)
        {
            this.humanDescription = humanDescription;
            this.isValid = isValid;
        }

        public bool isValid { get; }
        public bool isHuman => isValid;
        public HumanDescription humanDescription { get; }
    }
}
