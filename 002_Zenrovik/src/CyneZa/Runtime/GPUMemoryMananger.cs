/*
 * Pools Unity RenderTexture and Texture2D objects behind a lazily created static manager, so
 * callers can borrow a GPU resource that matches a size and format profile and then hand it back
 * for reuse. GetMemory walks the pool for a container whose Compare accepts the profile and which
 * is valid and not captured. Failing that, it prunes stale entries and builds a new container from
 * the profile. ReleaseMemory clears the capture flag and stamps the time. Containers left
 * uncaptured for longer than RemoveTime seconds of Time.time are disposed on the next pool miss.
 * Capture changes drive the OnCapture and OnRelase hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
public class GPUMemoryMananger
{
    /// <summary>
    /// Describes a resource; Compare decides whether an existing container can serve a request for
    /// this profile.
    /// </summary>
    public interface GPUMemoryInformation
    {
        bool Compare(GPUMemoryInformation compare);
    }

    private static GPUMemoryMananger mananger;
    public static GPUMemoryMananger GetMananger()
    {
        if (mananger == null)
            mananger = new GPUMemoryMananger();

        return mananger;
    }
    /// <summary>
    /// T must be the container type that matches the profile's struct. A pooled match is cast to T,
    /// so asking for Texture2DContainer with a RenderTextureInfomation profile that matches a
    /// pooled render texture throws InvalidCastException.
    /// </summary>
    public static T GetMemory<T>(GPUMemoryInformation getProfile) where T : GPUMemoryContainer, new()
    {
        return GetMananger().Get<T>(getProfile);
    }
    /// <summary>
    /// Returns the container to the pool instead of destroying it; a valid container stays listed
    /// for later reuse.
    /// </summary>
    public static void ReleaseMemory(GPUMemoryContainer releaseContainer)
    {
        GetMananger().Release(releaseContainer);
    }
    public class RenderTextureContainer : GPUMemoryContainer
    {
        RenderTexture renderTexture;

        /// <summary>
        /// Lets a container be passed where a RenderTexture is expected; after Dispose the
        /// conversion yields null.
        /// </summary>
        public static implicit operator RenderTexture(RenderTextureContainer d) => d.RenderTexture;

        public RenderTexture RenderTexture { get { return renderTexture; } }

        /// <summary>
        /// Profile the texture was built from; width and height read this profile, not the texture.
        /// </summary>
        public RenderTextureInfomation renderTextureInfomation;
        public int width
        {
            get { return renderTextureInfomation.widthPixel; }
        }
        public int height
        {
            get { return renderTextureInfomation.heightPixel; }
        }
        /// <summary>
        /// False when CreateContainer got a profile of another type, or after Dispose. Get then
        /// skips the container, and Release drops it from the pool.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return RenderTexture != null;
            }
        }

        override public void CreateContainer(GPUMemoryInformation memoryInfomation)
        {
            base.CreateContainer(memoryInfomation);
            // Any other profile type leaves renderTexture null, so the container is still returned
            // but is never valid.
            if (memoryInfomation is RenderTextureInfomation)
            {
                RenderTextureInfomation info = (RenderTextureInfomation)memoryInfomation;
                renderTextureInfomation = info;
                renderTexture = new RenderTexture(renderTextureInfomation.widthPixel, renderTextureInfomation.heightPixel, renderTextureInfomation.depth, renderTextureInfomation.textureFormat, renderTextureInfomation.readWrite);
            }
        }

        public override bool Compare(GPUMemoryInformation compare)
        {
            return renderTextureInfomation.Compare(compare);
        }

        /// <summary>
        /// Runs when IsCapture turns false. If this texture is still the active render target,
        /// active is reset to null so the returned texture is not left bound.
        /// </summary>
        public override void OnRelase()
        {
            base.OnRelase();
            if (RenderTexture.active == RenderTexture)
                RenderTexture.active = null ;
        }

        /// <summary>
        /// Releases the GPU memory before destroying the object, then nulls the field so IsValid
        /// reports false; a second call skips both steps.
        /// </summary>
        public override void Dispose()
        {
            if (renderTexture != null)
            {
                renderTexture.Release();
                UnityEngine.Object.Destroy(renderTexture);
            }
            renderTexture = null;
        }

        public struct RenderTextureInfomation : GPUMemoryInformation
        {
            public int widthPixel;
            public int heightPixel;
            public int depth;
            public RenderTextureFormat textureFormat;
            public RenderTextureReadWrite readWrite;
            /// <summary>
            /// Matches only another RenderTextureInfomation with equal width, height, depth, format
            /// and read/write mode; any other profile type returns false.
            /// </summary>
            public bool Compare(GPUMemoryInformation compare)
            {
                if (compare is RenderTextureInfomation)
                {
                    RenderTextureInfomation info = (RenderTextureInfomation)compare;
                    if (widthPixel != info.widthPixel
                        || heightPixel != info.heightPixel
                        || depth != info.depth
                        || textureFormat != info.textureFormat
                        || readWrite != info.readWrite)
                        return false;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Defaults to a 24-bit depth buffer, ARGB32 and linear read/write.
            /// </summary>
            public RenderTextureInfomation(int widthPixel, int heightPixel)
            {
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.depth = 24;
                this.textureFormat = RenderTextureFormat.ARGB32;
                this.readWrite = RenderTextureReadWrite.Linear;
            }
            public RenderTextureInfomation(int widthPixel, int heightPixel, int depth)
            {
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.depth = depth;
                this.textureFormat = RenderTextureFormat.ARGB32;
                this.readWrite = RenderTextureReadWrite.Linear;
            }
            public RenderTextureInfomation(int widthPixel, int heightPixel, int depth, RenderTextureFormat textureFormat, RenderTextureReadWrite readWrite )
            {
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.depth = depth;
                this.textureFormat = textureFormat;
                this.readWrite = readWrite;
            }
        }
    }
    /// <summary>
    /// Follows the same pooling contract as RenderTextureContainer for Texture2D, plus members that
    /// forward to the wrapped texture.
    /// </summary>
    public class Texture2DContainer : GPUMemoryContainer
    {
        Texture2D texture2D;

        public static implicit operator Texture2D(Texture2DContainer d) => d.Texture2D;

        public Texture2D Texture2D { get { return texture2D; } }

        public Texture2DInformation texture2DInformation;
        public int width
        {
            get { return texture2DInformation.widthPixel; }
        }
        public int height
        {
            get { return texture2DInformation.heightPixel; }
        }
        public override bool IsValid
        {
            get
            {
                return Texture2D != null;
            }
        }

        override public void CreateContainer(GPUMemoryInformation memoryInfomation)
        {
            base.CreateContainer(memoryInfomation);
            // A profile of another type leaves texture2D null, so IsValid stays false.
            if (memoryInfomation is Texture2DInformation)
            {
                Texture2DInformation info = (Texture2DInformation)memoryInfomation;
                texture2DInformation = info;
                texture2D = new Texture2D(texture2DInformation.widthPixel, texture2DInformation.heightPixel, texture2DInformation.textureFormat,texture2DInformation.mipCount,texture2DInformation.linear);
            }
        }

        public override bool Compare(GPUMemoryInformation compare)
        {
            return texture2DInformation.Compare(compare);
        }

        /// <summary>
        /// Nulls the field after Object.Destroy, so IsValid reports false and repeat calls skip the
        /// Destroy.
        /// </summary>
        public override void Dispose()
        {
            if (texture2D != null)
                UnityEngine.Object.Destroy(texture2D);
            texture2D = null;
        }

        // 情報の更新
        public void UpdateInfomation()
        {
            // Copies size, format and mip count back from the live texture, because LoadImage can
            // change them, so Compare then matches on what the texture really holds. The linear
            // flag is kept as it was.
            if (texture2D != null)
            {
                texture2DInformation.widthPixel = texture2D.width;
                texture2DInformation.heightPixel = texture2D.height;
                texture2DInformation.textureFormat = texture2D.format;
                texture2DInformation.mipCount = texture2D.mipmapCount;
            }
        }
        /// <summary>
        /// These forwarding instance calls dereference Texture2D directly, so they need a valid
        /// container.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { Texture2D.ReadPixels( source, destX, destY, recalculateMipMaps); }
        public FilterMode filterMode { get { return Texture2D.filterMode; } set { Texture2D.filterMode = value; } }
        public void SetPixels32(Color32[] colors, int miplevel = 0) { Texture2D.SetPixels32(colors, miplevel); }
        public void Apply() { Texture2D.Apply(); }
        /// <summary>
        /// Refreshes texture2DInformation right after loading, so the pooled profile follows the
        /// decoded image.
        /// </summary>
        public void LoadImage(byte[] data) { ImageConversion.LoadImage(Texture2D, data);UpdateInfomation(); }
        public byte[] EncodeToPNG() { return ImageConversion.EncodeToPNG(Texture2D); }
        public Color[] GetPixels() { return Texture2D.GetPixels(); }
        internal Color GetPixel(int v1, int v2) { return Texture2D.GetPixel(v1, v2); }

        public struct Texture2DInformation : GPUMemoryInformation
        {
            public int widthPixel;
            public int heightPixel;
            public TextureFormat textureFormat;
            public int mipCount;
            public bool linear;
            /// <summary>
            /// Equal only for another Texture2DInformation with the same size, format, mip count
            /// and linear flag.
            /// </summary>
            public bool Compare(GPUMemoryInformation compare)
            {
                if (compare is Texture2DInformation)
                {
                    Texture2DInformation info = (Texture2DInformation)compare;
                    if (widthPixel != info.widthPixel
                        || heightPixel != info.heightPixel
                        || textureFormat != info.textureFormat
                        || mipCount != info.mipCount
                        || linear != info.linear)
                        return false;
                    return true;
                }
                return false;
            }
            public Texture2DInformation(int widthPixel, int heightPixel)
            {
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.textureFormat = TextureFormat.RGBA32;
                this.mipCount = -1;
                this.linear = false;
            }
            public Texture2DInformation(int widthPixel, int heightPixel, TextureFormat textureFormat, bool mipChain, bool linear )
            {
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.textureFormat = textureFormat;
                // mipChain becomes either Texture2D.GenerateAllMips or a single level, and Compare
                // then distinguishes profiles by that stored count.
                this.mipCount = mipChain ? Texture2D.GenerateAllMips : 1;
                this.linear = linear;
            }
            public Texture2DInformation(int widthPixel, int heightPixel, TextureFormat textureFormat, int mipCount, bool linear)
            {
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.textureFormat = textureFormat;
                this.mipCount = mipCount;
                this.linear = linear;
            }

            /// <summary>
            /// Byte sequences that the PNG constructor checks at offset 0 and offset 12 of the
            /// data.
            /// </summary>
            public static byte[] pngHeader = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
            public static byte[] pngIHDR = new byte[] { 73, 72, 68, 82 };
            /// <summary>
            /// Reads only width and height from PNG data, without decoding the image; format, mip
            /// count and linear are always ARGB32, 1 and false. If either byte check fails, the
            /// size stays at the 2×2 default. The data needs at least 8 bytes, 16 once the
            /// signature matches and 27 once the IHDR tag matches, otherwise a copy or index
            /// throws.
            /// </summary>
            public Texture2DInformation(byte[] pngData ) { 
                int widthPixel = 2;
                    int heightPixel = 2;
                TextureFormat textureFormat = TextureFormat.ARGB32;
                int mipCount = 1;
                Boolean linear = false;

                var offset = 0;
                byte[] checkBuf = new byte[pngHeader.Length];
                Array.Copy(pngData, offset, checkBuf, 0, checkBuf.Length);
                offset += pngHeader.Length;
                if (checkBuf.SequenceEqual(pngHeader)==true)
                {


                    var buf = new byte[4];
                    Array.Copy(pngData, offset, buf, 0, buf.Length);
                    // PNG stores integers big-endian, so on little-endian hosts the four bytes are
                    // reversed before BitConverter reads them. Bytes 00 00 01 00 give 256.
                    if (BitConverter.IsLittleEndian) Array.Reverse(buf, 0, buf.Length);
                    var pngLength = BitConverter.ToInt32(buf, 0);
                    offset += 4;
                    byte[] checkIHDR = new byte[pngIHDR.Length];
                    Array.Copy(pngData, offset, checkIHDR, 0, checkIHDR.Length);
                    offset += pngIHDR.Length;

                    if (checkIHDR.SequenceEqual(pngIHDR) == true)
                    {

                        Array.Copy(pngData, offset, buf, 0, buf.Length);
                        if (BitConverter.IsLittleEndian) Array.Reverse(buf, 0, buf.Length);
                        // Width sits at offset 16 and height at offset 20, directly after the
                        // 8-byte signature, the 4-byte chunk length and the 4-byte tag.
                        widthPixel = BitConverter.ToInt32(buf, 0);
                        offset += 4;
                        Array.Copy(pngData, offset, buf, 0, buf.Length);
                        if (BitConverter.IsLittleEndian) Array.Reverse(buf, 0, buf.Length);
                        heightPixel = BitConverter.ToInt32(buf, 0);
                        offset += 4;
                        var bitDepth = pngData[offset];
                        offset += 2; // skip color type
                        var compressionMethod = pngData[offset];
                        offset += 2; // skip filter method

                    }
                }
                this.widthPixel = widthPixel;
                this.heightPixel = heightPixel;
                this.textureFormat = textureFormat;
                this.mipCount = mipCount;
                this.linear = linear;
            }
        }
    }

    /// <summary>
    /// Base for pooled resources. lastAccessTime holds the Time.time of the last creation, borrow
    /// or return and drives expiry; isCapture marks a container that is currently lent out.
    /// </summary>
    public abstract class GPUMemoryContainer
    {
        public float lastAccessTime;
        public bool isCapture;
        public bool releaseOnCollect;
        public virtual bool IsCapture
        {
            get
            {
                return isCapture;
            }
            set
            {
                // Hooks fire only on a real change: true to false calls OnRelase, false to true
                // calls OnCapture, and setting the same value calls neither.
                if(isCapture != value)
                {
                    if(isCapture)
                    {
                        OnRelase();
                    }
                    else
                    {
                        OnCapture();
                    }
                }
                isCapture = value;
            }
        }

        public virtual void OnCapture()
        {

        }
        public virtual void OnRelase()
        {

        }
        public abstract bool IsValid { get; }

        public abstract bool Compare(GPUMemoryInformation compare);
        public abstract void Dispose();

        /// <summary>
        /// Subclasses call this before allocating. It sets the flag to false, which fires no hook
        /// on a fresh container, and stamps the creation time.
        /// </summary>
        public virtual void CreateContainer(GPUMemoryInformation memoryInfomation)
        {
            IsCapture = false;
            lastAccessTime = Time.time;
        }
        /// <summary>
        /// The finalizer disposes the resource when the container is garbage-collected.
        /// </summary>
        ~GPUMemoryContainer()
        {
            Dispose();
        }
    }
    /// <summary>
    /// Seconds of Time.time that an uncaptured container may sit idle before RemoveUnusedMemory
    /// discards it.
    /// </summary>
    public const float RemoveTime = 10.0f;

    List<GPUMemoryContainer> containers = new List<GPUMemoryContainer>();
    ~GPUMemoryMananger()
    {
        Clear();
    }
    /// <summary>
    /// Disposes every pooled container and empties the list; in this code only the manager's
    /// finalizer calls it.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < containers.Count; i++)
        {
            containers[i].Dispose();
        }
        containers.Clear();
    }
    private void RemoveUnusedMemory()
    {
        // Example: at Time.time 25 the limit is 15, so an uncaptured container last touched at 14
        // is disposed and removed, while one touched at 16 survives.
        float limitTime = Time.time - RemoveTime;
        foreach (GPUMemoryContainer con in containers)
        {
            // Disposal covers entries past the limit that are uncaptured or invalid; the list
            // removal below drops only the uncaptured ones past the limit.
            if (!con.IsCapture || !con.IsValid)
            {
                if (con.lastAccessTime < limitTime)
                {
                    con.Dispose();
                }
            }
        }
        containers.RemoveAll(a => !a.IsCapture && a.lastAccessTime < limitTime);
    }

    /// <summary>
    /// First fit wins: the earliest matching, free and valid container in list order is reused.
    /// Pruning runs only on a miss, so expired containers stay listed while requests keep hitting.
    /// </summary>
    private T Get<T>(GPUMemoryInformation getProfile) where T : GPUMemoryContainer, new()
    {
        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i].Compare(getProfile) && !containers[i].IsCapture && containers[i].IsValid)
            {
                containers[i].IsCapture = true;
                containers[i].lastAccessTime = Time.time;
                return (T)containers[i];
            }
        }

        RemoveUnusedMemory();

        // The new container is captured, which fires OnCapture, and timestamped before it joins
        // the list, so the next Get cannot hand it out again.
        T container = new T();
        container.CreateContainer(getProfile);
        container.IsCapture = true;
        container.lastAccessTime = Time.time;
        containers.Add(container);

        return container;
    }


    private void Release(GPUMemoryContainer releaseContainer)
    {
        releaseContainer.IsCapture = false;
        releaseContainer.lastAccessTime = Time.time;
        // Only invalid containers leave the list here; valid ones wait for reuse or for expiry.
        // Releasing twice only refreshes the timestamp.
        if (containers.Contains(releaseContainer) && !releaseContainer.IsValid)
        {
            containers.Remove(releaseContainer);
        }
    }

}
}
