// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics device, targets and vertices. It draws
// nothing: each call takes what it is given. Only the members the demo calls.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum PrimitiveType { TriangleList, TriangleStrip }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    public enum CullMode { None }

    public enum SurfaceFormat { Color }

    public enum TextureUsage { None }

    public enum DepthFormat { Depth24Stencil8 }

    public enum MultiSampleType { None }

    public class GraphicsDevice
    {
        internal GraphicsDevice()
        {
            // The default depth buffer is made 800 × 600 whatever the preferred back-buffer size,
            // while XNA sizes it to the back buffer.
            DepthStencilBuffer = new DepthStencilBuffer(this, 800, 600, DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
        }

        public DisplayMode DisplayMode { get; } = new DisplayMode();

        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public RenderState RenderState { get; } = new RenderState();

        public VertexDeclaration VertexDeclaration
        {
            // Set-only, and the value is dropped; XNA's property can also be read.
            set { }
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
        }

        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount)
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount)
        {
        }
    }

    public class DisplayMode
    {
        public SurfaceFormat Format
        {
            // Always Color; XNA reports the display's current format.
            get { return SurfaceFormat.Color; }
        }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            // Width, height and multisampling are dropped, while XNA's buffer keeps its size.
            Format = format;
        }

        public DepthFormat Format { get; }
    }

    public class Texture2D
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
        }

        public void SetData<T>(T[] data)
        {
        }
    }

    public class RenderTarget2D : IDisposable
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
        }

        public GraphicsDevice GraphicsDevice { get; }

        public int Width { get; }

        public int Height { get; }

        public MultiSampleType MultiSampleType
        {
            get { return MultiSampleType.None; }
        }

        public int MultiSampleQuality
        {
            get { return 0; }
        }

        public Texture2D GetTexture()
        {
            return texture;
        }

        public void Dispose()
        {
        }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }
    }

    public struct VertexElement
    {
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public struct VertexPositionTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[2];

        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }

    public struct VertexPositionNormalTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[3];

        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }
    }
}
