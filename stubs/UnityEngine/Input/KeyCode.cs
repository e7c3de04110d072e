// Stand-in for Unity's KeyCode: the letter keys, with Unity's values (their lower-case characters).
namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }
}
