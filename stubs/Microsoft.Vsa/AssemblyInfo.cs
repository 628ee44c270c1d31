// Empty stand-in for Microsoft.Vsa.dll, which Mono lacks: XsltVideoService names it among the
// references of the provider code it compiles, so the compiler must find it in its folder.
[assembly: System.Reflection.AssemblyDescription("Empty stand-in for Microsoft.Vsa")]
