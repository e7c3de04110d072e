/*
 * Stand-in for the native "OpenSubdiv" plug-in library that 002_Zenrovik/src/UMX3rdParty/OpenSubdiv/OpenSubdiv.cs
 * imports: a small C wrapper written for this project over OpenSubdiv's Far API (Debian's libosd-dev).
 *
 * InitSubdivision builds a Catmull-Clark TopologyRefiner from the faces (vertsPerFace, vertFaces) and, when
 * numUVs > 0, a face-varying UV channel (uvFaces), refines it uniformly maxLevel times and writes back the
 * counts of the finest level: lenVertCount vertices, lenUVCount UVs and lenFacesCount faces (quads, four
 * indices each once maxLevel >= 1). It returns an ID, or -1 when the topology can't be built.
 * UpdateSubdivisionVertexBuffer interpolates the base positions and UVs into the finest level;
 * UpdateSubdivisionIndexBuffer writes its vertex and UV indices and the base face each face came from.
 * subOptions are the bits of OpenSubdiv.SetOption. There is no OpenCL here: InitOpenCL returns false.
 */
#include <opensubdiv/far/topologyDescriptor.h>
#include <opensubdiv/far/primvarRefiner.h>

#include <map>
#include <vector>

using namespace OpenSubdiv;

namespace
{
    /// A value of dimension N that the primvar refiner can blend.
    template <int N>
    struct Value
    {
        float v[N];

        void Clear(void * = 0)
        {
            for (int i = 0; i < N; ++i) v[i] = 0.0f;
        }

        void AddWithWeight(Value const & src, float weight)
        {
            for (int i = 0; i < N; ++i) v[i] += weight * src.v[i];
        }
    };

    struct Subdivision
    {
        Far::TopologyRefiner * refiner;
        int numVertices;
        int numUVs;
        std::vector<int> parentFaces;   // base face of each face of the finest level
    };

    std::map<int, Subdivision> subdivisions;
    int nextID = 0;

    /// Refines src (the base level values) through every level and copies the finest level to out.
    template <int N>
    void Refine(Subdivision const & s, float const * src, int count, float * out, bool faceVarying)
    {
        Far::TopologyRefiner const & refiner = *s.refiner;
        int total = faceVarying ? refiner.GetNumFVarValuesTotal(0) : refiner.GetNumVerticesTotal();
        std::vector<Value<N> > buffer(total);
        for (int i = 0; i < count; ++i)
            for (int k = 0; k < N; ++k) buffer[i].v[k] = src[i * N + k];

        Far::PrimvarRefiner primvar(refiner);
        Value<N> * level = &buffer[0];
        for (int l = 1; l < refiner.GetNumLevels(); ++l)
        {
            Far::TopologyLevel const & parent = refiner.GetLevel(l - 1);
            Value<N> * child = level + (faceVarying ? parent.GetNumFVarValues(0) : parent.GetNumVertices());
            if (faceVarying)
                primvar.InterpolateFaceVarying(l, level, child, 0);
            else
                primvar.Interpolate(l, level, child);
            level = child;
        }

        Far::TopologyLevel const & last = refiner.GetLevel(refiner.GetMaxLevel());
        int lastCount = faceVarying ? last.GetNumFVarValues(0) : last.GetNumVertices();
        for (int i = 0; i < lastCount; ++i)
            for (int k = 0; k < N; ++k) out[i * N + k] = level[i].v[k];
    }
}

extern "C"
{
    int InitSubdivision(int maxLevel, int numVertices, int numUVs, int numFaces, int const * vertsPerFace,
                        int const * vertFaces, int const * uvFaces, int * lenVertCount, int * lenUVCount,
                        int * lenFacesCount, int subOptions)
    {
        if (maxLevel < 0 || numVertices <= 0 || numFaces <= 0 || vertsPerFace == 0 || vertFaces == 0)
            return -1;

        Sdc::Options options;
        options.SetVtxBoundaryInterpolation((Sdc::Options::VtxBoundaryInterpolation)(subOptions & 3));
        options.SetFVarLinearInterpolation((Sdc::Options::FVarLinearInterpolation)((subOptions >> 2) & 7));
        options.SetCreasingMethod((Sdc::Options::CreasingMethod)((subOptions >> 5) & 1));
        options.SetTriangleSubdivision((Sdc::Options::TriangleSubdivision)((subOptions >> 6) & 1));

        Far::TopologyDescriptor desc;
        desc.numVertices = numVertices;
        desc.numFaces = numFaces;
        desc.numVertsPerFace = vertsPerFace;
        desc.vertIndicesPerFace = vertFaces;

        Far::TopologyDescriptor::FVarChannel uvChannel;
        bool hasUVs = numUVs > 0 && uvFaces != 0;
        if (hasUVs)
        {
            uvChannel.numValues = numUVs;
            uvChannel.valueIndices = uvFaces;
            desc.numFVarChannels = 1;
            desc.fvarChannels = &uvChannel;
        }

        typedef Far::TopologyRefinerFactory<Far::TopologyDescriptor> Factory;
        Far::TopologyRefiner * refiner =
            Factory::Create(desc, Factory::Options(Sdc::SCHEME_CATMARK, options));
        if (refiner == 0)
            return -1;
        refiner->RefineUniform(Far::TopologyRefiner::UniformOptions(maxLevel));

        Subdivision s;
        s.refiner = refiner;
        s.numVertices = numVertices;
        s.numUVs = hasUVs ? numUVs : 0;

        // The base face of each face, handed down level by level.
        std::vector<int> faces(refiner->GetNumFacesTotal());
        for (int f = 0; f < numFaces; ++f) faces[f] = f;
        Far::PrimvarRefiner primvar(*refiner);
        int * level = &faces[0];
        for (int l = 1; l < refiner->GetNumLevels(); ++l)
        {
            int * child = level + refiner->GetLevel(l - 1).GetNumFaces();
            primvar.InterpolateFaceUniform(l, level, child);
            level = child;
        }
        Far::TopologyLevel const & last = refiner->GetLevel(refiner->GetMaxLevel());
        s.parentFaces.assign(level, level + last.GetNumFaces());

        *lenVertCount = last.GetNumVertices();
        *lenUVCount = hasUVs ? last.GetNumFVarValues(0) : 0;
        *lenFacesCount = last.GetNumFaces();

        int id = nextID++;
        subdivisions[id] = s;
        return id;
    }

    void UpdateSubdivisionVertexBuffer(int subdivisionID, float const * verts, float const * uvs, float * outVertex,
                                       float * outUV)
    {
        std::map<int, Subdivision>::iterator it = subdivisions.find(subdivisionID);
        if (it == subdivisions.end())
            return;
        Subdivision const & s = it->second;
        if (verts != 0 && outVertex != 0)
            Refine<3>(s, verts, s.numVertices, outVertex, false);
        if (s.numUVs > 0 && uvs != 0 && outUV != 0)
            Refine<2>(s, uvs, s.numUVs, outUV, true);
    }

    void UpdateSubdivisionIndexBuffer(int subdivisionID, int * outVertIndices, int * outUVIndices,
                                      int * outParentFaces)
    {
        std::map<int, Subdivision>::iterator it = subdivisions.find(subdivisionID);
        if (it == subdivisions.end())
            return;
        Subdivision const & s = it->second;
        Far::TopologyLevel const & last = s.refiner->GetLevel(s.refiner->GetMaxLevel());
        int index = 0;
        for (int f = 0; f < last.GetNumFaces(); ++f)
        {
            Far::ConstIndexArray vertices = last.GetFaceVertices(f);
            for (int i = 0; i < vertices.size(); ++i, ++index)
            {
                if (outVertIndices != 0)
                    outVertIndices[index] = vertices[i];
                if (outUVIndices != 0)
                    outUVIndices[index] = s.numUVs > 0 ? last.GetFaceFVarValues(f, 0)[i] : -1;
            }
            if (outParentFaces != 0)
                outParentFaces[f] = s.parentFaces[f];
        }
    }

    void DeleteSubdivision(int subdivisionID)
    {
        std::map<int, Subdivision>::iterator it = subdivisions.find(subdivisionID);
        if (it == subdivisions.end())
            return;
        delete it->second.refiner;
        subdivisions.erase(it);
    }

    int InitOpenCL()
    {
        return 0;
    }

    int IsEnableOpenCL()
    {
        return 0;
    }

    void ReleaseOpenCL()
    {
    }
}
