using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CloudDemo
{
    /// <summary>
    /// A flat mesh of Dimension x Dimension cells, CellSize apart, at height 0 and centred on the
    /// origin in x/z. Each vertex points up and has a texture coordinate running 0..1 across the
    /// grid, where the displacement shader reads its height.
    /// </summary>
    public class Grid
    {
        private readonly Game game;
        private VertexDeclaration vertexDeclaration;
        internal VertexPositionNormalTexture[] vertices;
        internal int[] indices;

        public Grid(Game game)
        {
            this.game = game;
        }

        public int Dimension { get; set; }

        public int CellSize { get; set; }

        public void LoadGraphicsContent()
        {
            int side = Dimension + 1;
            float half = Dimension * CellSize / 2.0f;
            vertices = new VertexPositionNormalTexture[side * side];
            for (int z = 0; z < side; z++)
            {
                for (int x = 0; x < side; x++)
                {
                    vertices[x + z * side] = new VertexPositionNormalTexture(
                        new Vector3(x * CellSize - half, 0, z * CellSize - half), Vector3.Up,
                        new Vector2((float)x / Dimension, (float)z / Dimension));
                }
            }
            indices = CellTriangles(Dimension, Dimension);
            vertexDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
        }

        /// <summary>
        /// Called inside an effect pass.
        /// </summary>
        public void Draw()
        {
            game.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length / 3);
        }

        /// <summary>
        /// Two triangles a cell for a grid of vertices stored row by row, cellsAcross + 1 to a row.
        /// </summary>
        internal static int[] CellTriangles(int cellsAcross, int cellsDeep)
        {
            int side = cellsAcross + 1;
            int[] triangles = new int[cellsAcross * cellsDeep * 6];
            int n = 0;
            for (int z = 0; z < cellsDeep; z++)
            {
                for (int x = 0; x < cellsAcross; x++)
                {
                    int corner = x + z * side;
                    triangles[n++] = corner;
                    triangles[n++] = corner + 1;
                    triangles[n++] = corner + side;
                    triangles[n++] = corner + 1;
                    triangles[n++] = corner + side + 1;
                    triangles[n++] = corner + side;
                }
            }
            return triangles;
        }
    }
}
