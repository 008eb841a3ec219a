// Engine stand-in: lets the game's tests drive the stand-in's frames and input in their own process.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TheSwapper.Tests")]
