// Stand-in for XNA 3.1's Audio, Content and Storage namespaces, which Game1 names in using lines
// and calls nothing from. Part of a stand-in that draws nothing.
namespace Microsoft.Xna.Framework.Audio { }

namespace Microsoft.Xna.Framework.Content { }

namespace Microsoft.Xna.Framework.Storage { }
