// Stand-in for the engine (UnityEngine.Assertions): the namespace src imports; src calls none of Assert's members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
