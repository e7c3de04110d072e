namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 수명 관리 대상으로 지정한 클래스에 지정할 수 있습니다.
    /// <para>'Generate(new Randome())'와 같이 'operator new'를 이용하여 객체를 생성하는 메서드인 경우 해당 객체는 자동으로 관리 대상에 추가됩니다.</para>
    /// </summary>
    public class DisposeAttribute : ManagedAttribute
    {
        public DisposeAttribute()
            : base(canInitialize: false, canDispose: true)
        {
        }
    }
}
