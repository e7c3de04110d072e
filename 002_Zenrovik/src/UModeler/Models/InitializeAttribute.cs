/*
 * A ManagedAttribute created with the fixed base arguments true and false.
 */
namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 초기화
    /// </summary>
    public class InitializeAttribute : ManagedAttribute
    {
        public InitializeAttribute() : base(true, false) { }
    }
}
