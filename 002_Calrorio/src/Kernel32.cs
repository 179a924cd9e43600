namespace Calrorio
{
    /// <summary>
    /// Home of kernel32 imports that App names in a "using static"; App calls none of them today.
    /// </summary>
    public static class Kernel32
    {
    }
}
