/* Stand-in for Unity's KeyCode: the keys the game reads, with Unity's values (their lower-case characters). */
namespace UnityEngine
{
    public enum KeyCode
    {
        B = 98, C = 99, G = 103, J = 106, L = 108, M = 109, N = 110, P = 112, T = 116, V = 118
    }
}
