// Stand-in for WPF's PresentationFramework, which Mono lacks, for the programs and tests run under
// Mono only (the build uses the real one). It holds just the types that the library's models name
// in member signatures, so Mono can load and serialize those models; nothing here draws anything.
namespace System.Windows
{
    public class Style
    {
    }
}
