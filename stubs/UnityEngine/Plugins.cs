// Stand-ins for outside code the scripts name: the SelmeLio native plug-in (its namespace is only
// imported) and Reporter, a log viewer asset whose drawing ReporterGUI calls.
namespace SelmeLio.Native
{
    static class Plugin
    {
    }
}

public class Reporter : UnityEngine.MonoBehaviour
{
    public void OnGUIDraw()
    {
    }
}
