// Stand-in for UnityEngine.Networking, UnityEngine.AddressableAssets and
// UnityEngine.ResourceManagement.AsyncOperations (Unity engine and its Addressables package): there is
// no network, so every request fails with a connection error; addressable assets are the ones the host
// registered with Resources.Register under their address.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string fileName, byte[] data)
        {
        }
    }

    public class DownloadHandler
    {
        /// <summary>
        /// The text is always empty here; Unity's buffer handler returns the downloaded body as
        /// text.
        /// </summary>
        public string text => "";
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        bool m_Failed;

        UnityWebRequest(string method)
        {
            this.method = method;
        }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isNetworkError => m_Failed;

        public bool isHttpError => false;

        public string error => m_Failed ? "Cannot connect to destination host" : null;

        /// <summary>
        /// The uri and body are ignored and downloadHandler stays null here; Unity's Put and Post
        /// attach a DownloadHandlerBuffer to the request.
        /// </summary>
        public static UnityWebRequest Put(string uri, string bodyData) => new UnityWebRequest("PUT");

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => new UnityWebRequest("POST");

        public void SetRequestHeader(string name, string value)
        {
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => AsyncOperation.Schedule(new UnityWebRequestAsyncOperation(), () => m_Failed = true);

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None = 0,
        Succeeded = 1,
        Failed = 2
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal class Operation
        {
            public TObject Result;
            public AsyncOperationStatus Status;
            public bool Released;
        }

        internal Operation m_Op;

        public TObject Result => m_Op != null ? m_Op.Result : default;

        public AsyncOperationStatus Status => m_Op?.Status ?? AsyncOperationStatus.None;

        public bool IsValid() => m_Op != null && !m_Op.Released;

        // The load is done when the handle is made, so a callback runs as soon as it is added.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove
            {
            }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        string m_AssetGUID;

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        protected AsyncOperationHandle<T> Load<T>()
        {
            Object asset = Resources.Find(m_AssetGUID, typeof(T));
            var op = new AsyncOperationHandle<T>.Operation { Status = asset != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed };
            if (asset != null)
            {
                op.Result = (T)(object)asset;
            }
            return new AsyncOperationHandle<T> { m_Op = op };
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid)
            : base(guid)
        {
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync() => Load<TObject>();
    }

    public static class Addressables
    {
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.m_Op != null)
            {
                handle.m_Op.Released = true;
            }
        }
    }
}
