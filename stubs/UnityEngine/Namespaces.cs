// Stand-in for the engine (UnityEngine): see README.
namespace UnityEngine { }
