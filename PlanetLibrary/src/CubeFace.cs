/*
 * Builds and draws one face of a planet as a Width by Height grid of vertices. Construction runs
 * GenerateHeightmap first. It samples the z=1 cube face from -1 to 1, passes each point through
 * Mapping.CubeToSphereMapping, rotates it onto this face and hands it to the position delegate.
 * GenerateMesh then copies those points into vertices, builds a ring of points one step outside
 * the face, computes normals and uploads a vertex buffer. The triangle indices and the vertex
 * declaration are static and shared by every face, so CreatePatchIndices must run once before any
 * face is drawn.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace PlanetLibrary
{
    /// <summary>
    /// Represents a face of the cube
    /// </summary>
    public class CubeFace
    {
        // number of vertices/heightmap points on each axis.
        public static int Width = 127;
        /// <summary>
        /// Width and Height are static, so they size every face. The shared indices are built only
        /// once from them, so both must be set before CreatePatchIndices first runs.
        /// </summary>
        public static int Height = 127;
        // device, face parameters and samplers
        CreatePositionDelegate createPositionDelegate;
        GraphicsDevice device;
        Face face;
        // geometry
        VertexBuffer vertices;
        /// <summary>
        /// Kept after the upload because GetVertexPosition reads positions from it and Draw uses
        /// its length as the vertex count.
        /// </summary>
        VertexPositionNormalTextureColor[] vertexData;
        float radius;

        //Heightmap
        Vector3[,] Heightmap;
        /// <summary>
        /// Each border array holds points sampled one grid step past this face's edge, built the
        /// same way as the heightmap, so normals on the edge use neighbors that match the geometry
        /// beyond it. Left and right are indexed by row; top and bottom are indexed by column.
        /// </summary>
        Vector3[] leftBorderVertices;
        Vector3[] rightBorderVertices;
        Vector3[] topBorderVertices;
        Vector3[] bottomBorderVertices;

        // static members, shared among all faces, vertex declaration and indices
        public static VertexDeclaration CubeFaceVertexDeclaration;
        /// <summary>
        /// One index buffer serves all faces because every face has the same grid layout.
        /// </summary>
        static IndexBuffer indices;
        static int[] indexData;

        // constructor
        public CubeFace(GraphicsDevice device, Face face, float radius)
            : this(device, face, radius, null)
        {

        }

        public CubeFace(GraphicsDevice device, Face face, float radius, CreatePositionDelegate createPositionDelegate)
        {
            this.device = device;
            this.face = face;
            this.radius = radius;
            // The delegate is stored before Initialize runs, because GenerateHeightmap and
            // GenerateMesh call it. A null argument falls back to scaling by radius.
            this.createPositionDelegate = createPositionDelegate;
            if (this.createPositionDelegate == null)
            {
                //Add a position in world space for the vertexes. Allows for reposition of terrain.
                this.createPositionDelegate = new CreatePositionDelegate(CreatePosition);
            }
            // Initialize runs inside the constructor, so an override of GenerateMesh in a derived
            // class runs before that class's constructor body.
            Initialize();
        }

        #region XNA framework methods

        //Generate Heightmap, initialize vertex buffer and index buffer
        public void Initialize()
        {
            //Geometry
            GenerateHeightmap();
            // Order matters: GenerateMesh reads the Heightmap that GenerateHeightmap fills.
            GenerateMesh();
        }

        //Rotation matrix, matrix used to rotate sphere faces.
        private Matrix GetFaceMatrix()
        {
            Matrix mRotMat;
            // Every face is generated as the z=1 face and then rotated into place. Side faces turn
            // about the Y axis in 90-degree steps, and top and bottom turn about the X axis. An
            // unlisted value is treated as Front.
            switch (face)
            {
                case Face.Front: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0)); break;
                case Face.Right: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(90)); break;
                case Face.Back: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(180)); break;
                case Face.Left: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(-90)); break;
                case Face.Top: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(-90)); break;
                case Face.Bottom: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(90)); break;
                default: mRotMat = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0)); break;
            }
            return mRotMat;
        }

        public virtual void Clear()
        {
            // Only this face's data is released. The static indices and vertex declaration stay in
            // place for the other faces. Initialize must run again before this face is drawn.
            vertices.Dispose();
            vertices = null;
            vertexData = null;
            Heightmap = null;
            leftBorderVertices = null;
            rightBorderVertices = null;
            topBorderVertices = null;
            bottomBorderVertices = null;
        }
        #endregion

        #region Cube Face creation functions


        protected void CreatePosition(ref Vector3 InPosition, out Vector3 OutPosition)
        {
            // Places a sphere point at the planet radius and adds no height.
            OutPosition = InPosition * radius;
        }

        //Generate the heightmap on each face of the cube
        public void GenerateHeightmap()
        {
            //Adjust heightmap size so the whole thing doesn't overlap the last position
            float deltaWidth = (2.0f) / (Width - 1);
            // The step splits 2 units into Width-1 intervals. With 127 points it is 2/126, so
            // samples land on -1 and +1.
            float deltaHeight = (2.0f) / (Height - 1);
            //Center of each cube
            float HalfdeltaWidth = (deltaWidth / 2f);
            float HalfdeltaHeight = (deltaHeight / 2f);
           
            //Initialize T=width and height
            Heightmap = new Vector3[Width,Height];

            //Get the matrix for current face, rotate terrain along face.
            Matrix FaceRotation = GetFaceMatrix();

            //Y is for height map
            int Y = 0;
            // The half-step margin lets the last sample at 1 be taken even if repeated float
            // addition leaves it slightly above 1, and stops the loop before a further step. With
            // 127 points this fills indices 0 to 126.
            for (float PosY = -1; PosY < 1 + HalfdeltaHeight; PosY += deltaHeight,Y++)
            {
                int X = 0;
                for (float PosX = -1; PosX < 1 + HalfdeltaWidth; PosX += deltaWidth,X++)
                {

                    Vector3 spherePosition = Mapping.CubeToSphereMapping(PosX, PosY, 1);

                    //call method to create the position of height map (with perhaps noise)
                    spherePosition = Vector3.Transform(spherePosition, FaceRotation);
                    createPositionDelegate(ref spherePosition, out spherePosition);
                    Heightmap[X, Y] = spherePosition;
                }
            }
        }

        private int MapVertexIndex(int x, int y)
        {
            // Row-major layout, matching vertexData and the index buffer. With Width 127, the
            // point (2, 1) maps to 129.
            return y * Width + x;
        }

        //Method for getting vertex positions plus look at terrain on-face faces
        private Vector3 GetVertexPosition(int X, int Y)
        {
            //Left border
            if (X < 0)
            {
                if (Y < 0)
                {
                    Y = 0;
                }

                if (Y >= Height)
                {
                    Y = Height - 1;
                }

                // A negative X means the point one step left of the face, taken from the left
                // border. Y is clamped to the border's range, so (-1, -1) returns
                // leftBorderVertices[0].
                return leftBorderVertices[Y];
            }
            //Right border
            if (X >= Width)
            {
                if (Y < 0)
                {
                    Y = 0;
                }

                if (Y >= Height)
                {
                    Y = Height - 1;
                }
                return rightBorderVertices[Y];
            }

            //Bottom Border
            if (Y < 0)
            {
                if (X < 0)
                {
                    X = 0;
                }

                if (X >= Width)
                {
                    X = Width - 1;
                }
                return bottomBorderVertices[X];
            }

            //Top
            if (Y >= Height)
            {
                if (X < 0)
                {
                    X = 0;
                }

                if (X >= Width)
                {
                    X = Width - 1;
                }
                return topBorderVertices[X];
            }

            if (Y < 0)
            {
                Y = 0;
            }

            if (Y >= Height)
            {
                Y = Height - 1;
            }

            if (X < 0)
            {
                X = 0;
            }

            if (X >= Width)
            {
                X = Width - 1;
            }
            // Inside the face the position comes from the vertex data, so vertexData must already
            // be filled.
            return vertexData[MapVertexIndex(X, Y)].Position;
        }

        //Calculate Normals
        private void CalculateNormals()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // Central differences: line1 runs from the left neighbor to the right one, and
                    // line2 runs from the row below to the row above. Their normalized cross
                    // product is the normal. At x = 0 the left neighbor is leftBorderVertices[y],
                    // so edge normals still span two steps.
                    Vector3 line1 = GetVertexPosition(x + 1, y)
                        - GetVertexPosition(x - 1, y);
                    Vector3 line2 = GetVertexPosition(x, y + 1)
                        - GetVertexPosition(x, y - 1);
                    vertexData[MapVertexIndex(x, y)].Normal
                        = Vector3.Normalize(Vector3.Cross(line1, line2));
                }
            }
        }

        // this creates the mesh for each face of the cube.
        protected virtual void GenerateMesh()
        {

            //create VertexData constants, re-use for loops.
            float dx = 1f / (Width - 1);
            // Texture coordinates advance by 1/(Width-1) per column and 1/(Height-1) per row, so
            // they run from 0 at the first column and row to 1 at the last, like the positions.
            float dy = 1f / (Height - 1);
            float x = 0;
            float y = 0;

            //create columns of vertices for each face of the sphere
            int vertexCount = Width * Height;
            vertexData = new VertexPositionNormalTextureColor[vertexCount];

            float minV = 999999;
            float minX = minV, minY = minV, minZ = minV;
            float maxV = -999999;
            float maxX = maxV, maxY = maxV, maxZ = maxV;

            for (int Y = 0; Y < Height; Y++)
            {
                for (int X = 0; X < Width; X++)
                {
                    VertexPositionNormalTextureColor temp = default(VertexPositionNormalTextureColor);
                    temp.Position = Heightmap[X, Y];
                    temp.Color = Color.Green;
                    temp.TextureCoordinate = new Vector2(x, y);
                    vertexData[Y * Width + X] = temp;

                    if (temp.Position.X < minX) { minX = temp.Position.X; }
                    if (temp.Position.Y < minY) { minY = temp.Position.Y; }
                    if (temp.Position.Z < minZ) { minZ = temp.Position.Z; }

                    if (temp.Position.X > maxX) { maxX = temp.Position.X; }
                    if (temp.Position.Y > maxY) { maxY = temp.Position.Y; }
                    if (temp.Position.Z > maxZ) { maxZ = temp.Position.Z; }
                    x += dx;
                }
                x = 0;
                y += dy;
            }

            Matrix FaceRotation = GetFaceMatrix();
            //Calculate vertex positions with cube from (-1,-1,1) to (1,1,1)
            float deltaWidth = (2.0f) / (Width - 1);
            float deltaHeight = (2.0f) / (Height - 1);
            //Center of each cube
            float HalfdeltaWidth = (deltaWidth / 2f);
            float HalfdeltaHeight = (deltaHeight / 2f);

            //Left Border
            leftBorderVertices = new Vector3[Height];

            //Right Border
            rightBorderVertices = new Vector3[Height];

            //Left and right
            int borderY = 0;
            // Uses the same stepping as GenerateHeightmap, so borderY matches the heightmap row.
            // Each point is sampled at x = -1 - deltaWidth or x = +1 + deltaWidth, one step past
            // the edge, and goes through the same mapping, rotation and delegate.
            for (float PosY = -1; PosY < 1 + HalfdeltaHeight; PosY += deltaHeight, borderY++)
            {
                //Left
                Vector3 spherePosition = Mapping.CubeToSphereMapping(-1 - deltaWidth, PosY, 1);
                spherePosition = Vector3.Transform(spherePosition, FaceRotation);
                createPositionDelegate(ref spherePosition, out spherePosition);
                leftBorderVertices[borderY] = spherePosition;

                //Right
                spherePosition = Mapping.CubeToSphereMapping(+1 + deltaWidth, PosY, 1);
                spherePosition = Vector3.Transform(spherePosition, FaceRotation);
                createPositionDelegate(ref spherePosition, out spherePosition);
                rightBorderVertices[borderY] = spherePosition;
            }
            //Top and bottom border
            topBorderVertices = new Vector3[Width];
            bottomBorderVertices = new Vector3[Width];

            //Top and bottom 
            int borderX = 0;
            // Top and bottom borders do the same per column, at y = 1 + deltaHeight and y = -1 -
            // deltaHeight.
            for (float PosX = -1; PosX < 1 + HalfdeltaWidth; PosX += deltaWidth, borderX++)
            {
                //Top
                Vector3 spherePosition = Mapping.CubeToSphereMapping(PosX, 1 + deltaHeight, 1);
                spherePosition = Vector3.Transform(spherePosition, FaceRotation);
                createPositionDelegate(ref spherePosition, out spherePosition);
                topBorderVertices[borderX] = spherePosition;

                //bottom
                spherePosition = Mapping.CubeToSphereMapping(PosX, -1 - deltaHeight, 1);
                spherePosition = Vector3.Transform(spherePosition, FaceRotation);
                createPositionDelegate(ref spherePosition, out spherePosition);
                bottomBorderVertices[borderX] = spherePosition;
            }

            // Calculate Normals for lighting
            CalculateNormals();

            // Normals are computed before this upload because SetData copies vertexData as it
            // stands, so later changes to the array need another SetData. The buffer size in bytes
            // is the vertex count times SizeInBytes.
            vertices = new VertexBuffer(device, vertexData.Length * VertexPositionNormalTextureColor.SizeInBytes, BufferUsage.WriteOnly);
            vertices.SetData<VertexPositionNormalTextureColor>(vertexData);
        }

        // create indices for each face
        public static void CreatePatchIndices(GraphicsDevice Device)
        {
            // static, same indices and vertex declaration for all the patches
            if (indexData != null)
                return;

            // create vertex declaration
            CubeFaceVertexDeclaration = new VertexDeclaration(Device, VertexPositionNormalTextureColor.VertexElements);

            // create indices
            int indexCount = ((Width - 1) * (Height - 1)) * 6;
            // Each grid cell gets two triangles and six index slots. With 127 points per side
            // there are 126 by 126 cells, so 95256 indices.
            indexData = new int[indexCount];

            for (int y = 0; y < Height - 1; y++)
            {
                for (int x = 0; x < Width - 1; x++)
                {
                    int indx = (y * (Width - 1) + x) * 6;

                    // For cell (0, 0) the two triangles are 127, 128, 0 and 128, 1, 0. Together
                    // they cover the square between rows 0 and 1.
                    indexData[indx + 0] = (y + 1) * Width + (x);
                    indexData[indx + 1] = (y + 1) * Width + (x + 1);

                    indexData[indx + 2] = (y) * Width + (x);
                    indexData[indx + 3] = (y + 1) * Width + (x + 1);
                    indexData[indx + 4] = (y) * Width + (x + 1);
                    indexData[indx + 5] = (y) * Width + (x);
                }
            }
            // The int element type makes these 32-bit indices.
            indices = new IndexBuffer(Device, typeof(int), indexData.Length, BufferUsage.WriteOnly);
            indices.SetData<int>(indexData);
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Draw a CubeFace, using a shader
        /// </summary>
        /// <param name="shader">Effect shader to use.</param>
        public void Draw(Effect shader)
        {
            // Only the first pass of the current technique is applied.
            shader.Begin();
            shader.CurrentTechnique.Passes[0].Begin();
            // The vertex declaration is not set here. The caller sets device.VertexDeclaration,
            // which is why CubeFaceVertexDeclaration is public.
            device.Vertices[0].SetSource(vertices, 0, VertexPositionNormalTextureColor.SizeInBytes);
            device.Indices = indices;

            // Because indices is static, CreatePatchIndices must have run first. With 127 by 127
            // points this draws 16129 vertices as 31752 triangles.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexData.Length, 0, indexData.Length / 3);

            shader.CurrentTechnique.Passes[0].End();
            shader.End();
        }
        #endregion
    }
}
