/* Stand-in for Unity's UnityEngine.Assertions namespace: the project's files import it but call none of Assert's members. */
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
