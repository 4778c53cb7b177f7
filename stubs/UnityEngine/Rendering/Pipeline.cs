// Stand-in for UnityEngine.Rendering (Unity engine): command buffers that record their global shader
// settings and apply them when executed, the scriptable pipeline's types, which draw nothing, and GPU
// read-backs of a render texture's pixels.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum BlendOp
    {
        Add = 0,
        ReverseSubtract = 2
    }

    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }

    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2
    }

    [Flags]
    public enum CullingOptions
    {
        None = 0
    }

    [Flags]
    public enum SortingCriteria
    {
        None = 0,
        SortingLayer = 1,
        RenderQueue = 2,
        BackToFront = 4,
        QuantizedFrontToBack = 8,
        OptimizeStateChanges = 16,
        CanvasOrder = 32,
        CommonOpaque = SortingLayer | RenderQueue | QuantizedFrontToBack | OptimizeStateChanges | CanvasOrder,
        CommonTransparent = SortingLayer | RenderQueue | BackToFront | OptimizeStateChanges
    }

    public struct RenderTargetIdentifier
    {
        internal readonly BuiltinRenderTextureType m_Type;
        internal readonly int m_NameID;
        internal readonly Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_Type = type;
            m_NameID = -1;
            m_Texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            m_Type = BuiltinRenderTextureType.None;
            m_NameID = nameID;
            m_Texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            m_Type = BuiltinRenderTextureType.None;
            m_NameID = -1;
            m_Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);

        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);

        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    public class CommandBuffer
    {
        readonly List<Action> m_Commands = new List<Action>();

        public string name { get; set; } = "";

        internal void Execute()
        {
            foreach (Action command in m_Commands)
            {
                command();
            }
        }

        public void Clear() => m_Commands.Clear();

        public void BeginSample(string name)
        {
        }

        public void EndSample(string name)
        {
        }

        public void SetGlobalFloat(int nameID, float value) => m_Commands.Add(() => Shader.SetGlobalFloat(nameID, value));

        public void SetGlobalFloat(string name, float value) => SetGlobalFloat(Shader.PropertyToID(name), value);

        public void SetGlobalInt(int nameID, int value) => m_Commands.Add(() => Shader.SetGlobalInt(nameID, value));

        public void SetGlobalVector(int nameID, Vector4 value) => m_Commands.Add(() => Shader.SetGlobalVector(nameID, value));

        /// <summary>
        /// Only a texture identifier reaches the global here, so one built from a name ID or a
        /// built-in type sets a null texture, whereas Unity binds whatever target the identifier
        /// names.
        /// </summary>
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => m_Commands.Add(() => Shader.SetGlobalTexture(nameID, value.m_Texture));

        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => SetGlobalTexture(Shader.PropertyToID(name), value);

        public void EnableShaderKeyword(string keyword) => m_Commands.Add(() => Shader.EnableKeyword(keyword));

        public void DisableShaderKeyword(string keyword) => m_Commands.Add(() => Shader.DisableKeyword(keyword));

        /// <summary>
        /// GetTemporaryRT and the target, clear, matrix, viewport, scissor, blit and draw commands
        /// below record nothing in this stub, unlike Unity, which queues each of them to run when
        /// the buffer executes.
        /// </summary>
        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc, FilterMode filter = FilterMode.Point)
        {
        }

        public void ReleaseTemporaryRT(int nameID)
        {
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }

        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj)
        {
        }

        public void SetViewport(Rect pixelRect)
        {
        }

        public void EnableScissorRect(Rect scissor)
        {
        }

        public void DisableScissorRect()
        {
        }

        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat = null, int pass = -1)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat = null, int pass = -1)
        {
        }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
        }

        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount)
        {
        }
    }

    public static class CommandBufferPool
    {
        static readonly Stack<CommandBuffer> s_Pool = new Stack<CommandBuffer>();

        public static CommandBuffer Get(string name)
        {
            CommandBuffer cmd = s_Pool.Count > 0 ? s_Pool.Pop() : new CommandBuffer();
            cmd.name = name;
            return cmd;
        }

        public static void Release(CommandBuffer buffer)
        {
            buffer.Clear();
            s_Pool.Push(buffer);
        }
    }

    public struct ShaderTagId
    {
        readonly string m_Name;

        public ShaderTagId(string name)
        {
            m_Name = name;
        }
    }

    public struct RenderQueueRange
    {
        readonly int m_Lower, m_Upper;

        public RenderQueueRange(int lowerBound, int upperBound)
        {
            m_Lower = lowerBound;
            m_Upper = upperBound;
        }

        public static RenderQueueRange all => new RenderQueueRange(0, 5000);

        public static RenderQueueRange opaque => new RenderQueueRange(0, 2500);

        public static RenderQueueRange transparent => new RenderQueueRange(2501, 5000);
    }

    public struct SortingSettings
    {
        public SortingSettings(Camera camera)
        {
            criteria = SortingCriteria.None;
        }

        public SortingCriteria criteria { get; set; }
    }

    public struct DrawingSettings
    {
        readonly ShaderTagId[] m_Passes;

        public DrawingSettings(ShaderTagId shaderPassName, SortingSettings sortingSettings)
        {
            m_Passes = new ShaderTagId[16];
            m_Passes[0] = shaderPassName;
            this.sortingSettings = sortingSettings;
            enableDynamicBatching = false;
            enableInstancing = true;
        }

        public SortingSettings sortingSettings { get; set; }

        public bool enableDynamicBatching { get; set; }

        public bool enableInstancing { get; set; }

        public void SetShaderPassName(int index, ShaderTagId shaderPassName) => m_Passes[index] = shaderPassName;
    }

    public struct FilteringSettings
    {
        public FilteringSettings(RenderQueueRange? renderQueueRange)
        {
            this.renderQueueRange = renderQueueRange ?? RenderQueueRange.all;
            layerMask = -1;
            renderingLayerMask = uint.MaxValue;
        }

        public RenderQueueRange renderQueueRange { get; set; }

        public int layerMask { get; set; }

        public uint renderingLayerMask { get; set; }
    }

    public struct ScriptableCullingParameters
    {
        public CullingOptions cullingOptions { get; set; }
    }

    public struct CullingResults
    {
    }

    public struct ScriptableRenderContext
    {
        /// <summary>
        /// Runs the buffer's recorded commands at once, whereas Unity only schedules them and runs
        /// them when Submit is called.
        /// </summary>
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) => commandBuffer.Execute();

        public void SetupCameraProperties(Camera camera, bool stereoSetup = false)
        {
        }

        /// <summary>
        /// Culls nothing here, and DrawRenderers and DrawSkybox draw nothing, whereas Unity returns
        /// the visible objects and draws them.
        /// </summary>
        public CullingResults Cull(ref ScriptableCullingParameters parameters) => default;

        public void DrawRenderers(CullingResults cullingResults, ref DrawingSettings drawingSettings, ref FilteringSettings filteringSettings)
        {
        }

        public void DrawSkybox(Camera camera)
        {
        }

        public void Submit()
        {
        }
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class RenderPipelineManager
    {
        /// <summary>
        /// Nothing raises this event in this stub, unlike Unity, which raises it after each camera
        /// finishes rendering.
        /// </summary>
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }

        public static bool useScriptableRenderPipelineBatching { get; set; }
    }

    public sealed class SortingGroup : Behaviour
    {
        string m_SortingLayer = "Default";

        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get => m_SortingLayer;
            set => m_SortingLayer = value ?? "Default";
        }

        public int sortingLayerID
        {
            get => Renderer.LayerId(m_SortingLayer);
            set => m_SortingLayer = Renderer.LayerName(value);
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        readonly bool m_Valid;
        readonly int m_Width, m_Height;
        readonly Color32[] m_Pixels;

        internal AsyncGPUReadbackRequest(int width, int height, Color32[] pixels)
        {
            m_Valid = true;
            m_Width = width;
            m_Height = height;
            m_Pixels = pixels;
        }

        /// <summary>
        /// A request made by Request is complete at once, with the pixels copied at the moment of
        /// the call, whereas in Unity the read-back finishes on the GPU some frames later.
        /// </summary>
        public bool done => true;

        public bool hasError => !m_Valid;

        public int width => m_Width;

        public int height => m_Height;

        public void WaitForCompletion()
        {
        }

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (!m_Valid)
            {
                throw new InvalidOperationException("Cannot access the data as it is not available");
            }
            // Any T other than Color32, or a source that is not a RenderTexture, gives width times
            // height default elements here, while Unity reinterprets the read-back bytes as T.
            return new NativeArray<T>(m_Pixels != null && typeof(T) == typeof(Color32) ? (T[])(object)m_Pixels : new T[m_Width * m_Height]);
        }
    }

    public static class AsyncGPUReadback
    {
        // The render texture's pixels as they are now.
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0) => new AsyncGPUReadbackRequest(src.width, src.height, (Color32[])(src as RenderTexture)?.m_Pixels?.Clone());
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly T[] m_Array;

        internal NativeArray(T[] array)
        {
            m_Array = array;
        }

        public int Length => m_Array?.Length ?? 0;

        public T[] ToArray() => (T[])(m_Array ?? new T[0]).Clone();

        public void CopyTo(T[] array) => Array.Copy(m_Array ?? new T[0], array, Length);
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
    }
}
