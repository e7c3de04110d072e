/*
 * What the scene view draws of a rigged mesh's skeleton: the bone tree, the selected bone and its
 * mirror. It only holds that state for the drawing code; nothing here computes the mesh.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class RiggingMeshRender
    {
        public Transform selectedBone;
        public Transform symmetricBone;

        private CyneZaEditableMesh modeler;
        private RiggingBoneTree boneTree;

        public CyneZaEditableMesh GetModeler()
        {
            return modeler;
        }

        public RiggingBoneTree BoneTree => boneTree;

        public void SetModeler(CyneZaEditableMesh inModeler)
        {
            modeler = inModeler;
        }

        public void SetBoneTree(RiggingBoneTree inBoneTree)
        {
            boneTree = inBoneTree;
        }

        /// <summary>
        /// Forgets the bones, so that nothing stale is drawn until the tree is set again.
        /// </summary>
        public void Invalidate()
        {
            boneTree = null;
            selectedBone = null;
            symmetricBone = null;
        }
    }
}
