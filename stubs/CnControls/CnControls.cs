// Stand-in for the CnControls input asset: only the namespace that MainLoop imports.
namespace CnControls
{
    static class Namespace { }
}
