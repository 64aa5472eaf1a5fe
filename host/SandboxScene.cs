public class SandboxScene
{
    public string WorldLine() => "";
}
