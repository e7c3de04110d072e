/*
 * Rigging as the editor drives it, on the editor of ModelerEditor: a 2 x 2 quad across x = 0
 * with the bones Hips, LeftArm and RightArm under the modeller (made as the editor's Add Bone makes
 * them), rigging switched on, then the weight, pose, root, envelope and avatar commands through
 * UMXCommandService, the skinned Unity mesh they build and the data pack that keeps them.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Rigging
{
    /// <summary>
    /// Each test gets the quad and bones that the constructor rigs on the inherited modeller, then
    /// drives commands through the inherited Run, Execute, Tick and UpdateShelf helpers and checks
    /// the rigging data, the vertex pool and the built Unity mesh.
    /// </summary>
    public class RiggingTests : ModelerEditor
    {
        // Bone indices of the rigging data: the modeller itself is the root bone 0.
        private const int Hips = 1, LeftArm = 2, RightArm = 3;

        public RiggingTests()
        {
            // xUnit makes a new instance for every test, so each test starts from its own freshly
            // rigged quad.
            Rig(modeler);
        }

        private void SetUndo(int fromEnd, bool isUndo)
        {
            // fromEnd counts back from the newest command, so 1 is the last one run. Flipping
            // IsUndo and then ticking applies an undo or redo before the caller asserts.
            UMXCommandService.GetCommand(UMXCommandService.Commands[UMXCommandService.Commands.Count - fromEnd]).IsUndo = isUndo;
            Tick();
        }

        private void Rig(CyneZaEditableMesh target)
        {
            // The corners become vertices 0 to 3 in this order, which the face and the tests'
            // vertex ids use: 0 lower left, 1 lower right, 2 upper right, 3 upper left.
            foreach (var corner in new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 2, 0), new Vector3(-1, 2, 0) })
            {
                Run(new CreateVertexCommand(corner), target);
            }
            Run(new CreateFaceCommand(new System.Collections.Generic.List<int> { 0, 1, 2, 3 }), target);
            // The bones are made before rigging is switched on; the first test shows that
            // activation then lists all of them.
            AddBones(target);
            Run(new ActivateRiggingCommand(true), target);
        }

        private static void AddBones(CyneZaEditableMesh target)
        {
            // Hips sits at the modeller's origin, and the two arms are its children one unit up at
            // x = -1 and x = 1, mirrored across x = 0. This gives the parent indices -1, 0, 1, 1.
            var hips = BoneUndoExecutor.CreateObject(target.transform, "Hips", Vector3.zero, Quaternion.identity, Vector3.one, true);
            BoneUndoExecutor.CreateObject(hips, "LeftArm", new Vector3(-1, 1, 0), Quaternion.identity, Vector3.one, true);
            BoneUndoExecutor.CreateObject(hips, "RightArm", new Vector3(1, 1, 0), Quaternion.identity, Vector3.one, true);
        }

        private RiggingData Rigging => modeler.SourceMesh.RiggingData;

        private Transform Bone(int index) => Rigging.AllBonesTransform[index];

        /// <summary>The bone each vertex leans on most, by rigging-data index.</summary>
        private static int[] MainBones(CyneZaEditableMesh target)
        {
            // For each vertex, in VertexIter order, the four bone slots are sorted by weight and
            // the first bone is taken. OrderByDescending is stable, so on a tie the earlier slot
            // wins. A vertex still wholly on the modeller gives 0.
            var pool = target.GetEdMesh().VertexPool;
            return new VertexIter(target.GetEdMesh()).Select(v => pool.GetBoneWeight(v)).Select(w => new[] { (w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1), (w.boneIndex2, w.weight2), (w.boneIndex3, w.weight3) }
                .OrderByDescending(b => b.Item2).First().Item1).ToArray();
        }

        /// <summary>The built mesh's weights, each as the names of its bones with their weights.</summary>
        private string[] BuiltWeights()
        {
            // Only the first two weight slots of each Unity BoneWeight are read, and zero weights
            // are dropped. Indices are named through the renderer's bones array, so a vertex split
            // 0.75 root and 0.25 LeftArm reads "<modeller>*0.75+LeftArm*0.25".
            var mesh = modeler.GetRenderableMesh().SharedMesh;
            var bones = modeler.GetComponent<SkinnedMeshRenderer>().bones;
            return mesh.boneWeights.Select(w => string.Join("+", new[] { (w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1) }
                .Where(b => b.Item2 > 0f).Select(b => $"{bones[b.Item1].name}*{b.Item2}"))).ToArray();
        }

        [Fact]
        public void ActivatingBuildsTheBoneTreeAndSkinsTheBuiltMeshToTheRoot()
        {
            // The modeller's own transform is bone 0, followed by the three bones made by
            // AddBones.
            Assert.Equal(new[] { modeler.name, "Hips", "LeftArm", "RightArm" }, Rigging.AllBonesTransform.Select(b => b.name));
            Assert.Equal(new[] { -1, 0, 1, 1 }, Rigging.BoneTree.RiggingBones.Select(b => b.parentIndex));
            // Before any weighting, every vertex of the built mesh is bound wholly to the root
            // bone.
            Assert.Equal(Enumerable.Repeat(modeler.name + "*1", 4), BuiltWeights());

            Run(new ActivateRiggingCommand(false));
            // Switching rigging off leaves the built mesh with no bone weights at all.
            Assert.Empty(modeler.GetRenderableMesh().SharedMesh.boneWeights);
        }

        [Fact]
        public void AutoWeightBindsVerticesToTheNearestBonesWithTheirBindPoses()
        {
            // The exclusion is set straight on the source mesh, not through a command, so undo
            // does not touch it.
            modeler.SourceMesh.SetBoneExcludeWeight(RightArm, true);
            Run(new AutoWeightCommand(modeler.transform.localToWorldMatrix, 0f, 0f));

            // With RightArm left out, all but the upper left corner lie nearest the Hips end of the
            // Hips-LeftArm line.
            Assert.Equal(new[] { Hips, Hips, Hips, LeftArm }, MainBones(modeler));
            var mesh = modeler.GetRenderableMesh().SharedMesh;
            var bones = modeler.GetComponent<SkinnedMeshRenderer>().bones;
            // The renderer lists only the bones that carry weight here, not all four rigging
            // bones. BuiltWeights indexes into this shorter array.
            Assert.Equal(new[] { "Hips", "LeftArm" }, bones.Select(b => b.name));
            for (int i = 0; i < bones.Length; i++)
            {
                // Each bind pose is the bone's world-to-local matrix times the modeller's
                // local-to-world matrix.
                Assert.Equal(bones[i].worldToLocalMatrix * modeler.transform.localToWorldMatrix, mesh.bindposes[i]);
            }

            // Undo rebuilds the skin from the restored weights; redo replays the computed ones.
            SetUndo(1, true);
            Assert.Equal(Enumerable.Repeat(modeler.name + "*1", 4), BuiltWeights());
            SetUndo(1, false);
            Assert.Equal(new[] { Hips, Hips, Hips, LeftArm }, MainBones(modeler));
        }

        [Fact]
        public void WeightScaleAndBrushChangeOneBonesShare()
        {
            var pool = modeler.GetEdMesh().VertexPool;
            // Vertices 0 and 1 start wholly on LeftArm. Scaling vertex 0's LeftArm share by 0.25
            // leaves it 0.25, and the asserted build puts the other 0.75 on the root.
            Run(new BoneWeightCommand(new[] { 0, 1 }, LeftArm, 1f));
            Run(new BoneWeightScaleCommand(new[] { 0 }, LeftArm, 0.25f));
            // The Mix dab gives vertex 1 RightArm 0.75; the asserted build leaves LeftArm holding
            // 0.25.
            var brush = new BoneWeightBrushCommand(BoneWeightBrushCommand.WeightBrushType.Mix, RightArm) { VertexIDs = { 1 }, VertexWeights = { 0.75f } };
            // The editor's brush hands its dab to the shelf once the command has run.
            brush.ModelerMesh = modeler;
            // The command is executed directly instead of through Run, so that UpdateMesh can
            // follow the execution before the tick.
            UMXCommandService.Execute(brush);
            brush.UpdateMesh();
            Tick();

            Assert.Equal(0.25f, pool.GetBoneWeight(0, LeftArm));
            Assert.Equal(0.75f, pool.GetBoneWeight(1, RightArm));
            Assert.Equal(new[] { modeler.name + "*0.75+LeftArm*0.25", "RightArm*0.75+LeftArm*0.25" }, BuiltWeights().Take(2));
        }

        [Fact]
        public void WeightBrushDabsMixFromTheWeightAtTheStrokesStart()
        {
            var pool = modeler.GetEdMesh().VertexPool;
            var brush = Execute(new BoneWeightBrushCommand(BoneWeightBrushCommand.WeightBrushType.Mix, RightArm));
            // The weight-paint tool starts each vertex that the stroke reaches before its dab.
            brush.StartModify(2);
            brush.StartModify(3);
            // First dab at strength 1: vertex 2 mixes fully to RightArm, and vertex 3 goes halfway
            // at 0.5.
            brush.Assign(new System.Collections.Generic.Dictionary<int, float> { [2] = 1f, [3] = 0.5f }, 1f, RightArm);
            UpdateShelf(brush);
            // Second dab at strength 0.5 on vertex 2. Mixing from 1 would keep it at 1. The
            // asserted 0.5 shows the dab mixes from the weight of 0 the vertex had when the stroke
            // started.
            brush.Assign(new System.Collections.Generic.Dictionary<int, float> { [2] = 1f }, 0.5f, RightArm);
            UpdateShelf(brush);
            Tick();

            Assert.Equal(0.5f, pool.GetBoneWeight(2, RightArm));
            Assert.Equal(0.5f, pool.GetBoneWeight(3, RightArm));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => brush.Assign(new System.Collections.Generic.Dictionary<int, float> { [0] = 1f }, 1f, RightArm));
        }

        [Fact]
        public void WeightMirrorCopiesTheLeftWeightsOntoTheMirroredBones()
        {
            // Vertices 0 and 3 on the left side, at x = -1, go wholly to LeftArm. Mirroring across
            // the plane x = 0 gives the right-side vertices 1 and 2 RightArm.
            Run(new BoneWeightCommand(new[] { 0, 3 }, LeftArm, 1f));
            Run(new WeightMirrorCommand(new PlaneEx(Vector3.right, 0f)));

            Assert.Equal(new[] { LeftArm, RightArm, RightArm, LeftArm }, MainBones(modeler));
            SetUndo(1, true);
            // Undoing the mirror puts 1 and 2 back on the root, while 0 and 3 keep LeftArm from
            // the earlier command.
            Assert.Equal(new[] { "LeftArm*1", modeler.name + "*1", modeler.name + "*1", "LeftArm*1" }, BuiltWeights());
        }

        [Fact]
        public void MeshWeightTransferSamplesAnotherSkinnedMeshByBoneName()
        {
            // The source is rigged the same way, so its bone names match the target's. The
            // transfer matches bones by those names.
            var source = NewModeler();
            Rig(source);
            Run(new BoneWeightCommand(new[] { 0, 3 }, LeftArm, 1f), source);
            Run(new BoneWeightCommand(new[] { 1, 2 }, RightArm, 1f), source);

            Run(new MeshWeightTransferCommand(source.GetComponent<SkinnedMeshRenderer>(), modeler.transform.localToWorldMatrix, 1f, false, 0f));

            Assert.Equal(new[] { LeftArm, RightArm, RightArm, LeftArm }, MainBones(modeler));
        }

        [Fact]
        public void PosesAreWrittenReadResetAndRebound()
        {
            var arm = Bone(LeftArm);
            // Slot 1 keeps the rest pose with the arm at (-1, 1, 0). Slot 2 keeps the arm moved to
            // x = -2.
            Run(new WritePoseCommand(Rigging, 1));
            arm.position = new Vector3(-2, 1, 0);
            Run(new WritePoseCommand(Rigging, 2));

            // Reset brings the arm back to (-1, 1, 0), not to the later slot 2 position.
            Run(new ResetPosesCommand());
            Assert.Equal(new Vector3(-1, 1, 0), arm.position);
            Run(new ReadPoseCommand(Rigging, 2));
            Assert.Equal(new Vector3(-2, 1, 0), arm.position);
            // Undoing the read returns the arm to where it was before slot 2 was read.
            SetUndo(1, true);
            Assert.Equal(new Vector3(-1, 1, 0), arm.position);

            arm.position = new Vector3(-3, 1, 0);
            Run(new RebindPosesCommand());
            // After the arm moves to x = -3, rebinding stores a pose matrix built from its current
            // transform, like the bind poses checked earlier.
            Assert.Equal(arm.worldToLocalMatrix * modeler.transform.localToWorldMatrix, Rigging.AllBonesPoseTRS[LeftArm].GetLocalToWorldMatrix());
        }

        [Fact]
        public void RootChangeAndRemapFollowTheNewRoot()
        {
            var hips = Bone(Hips);
            // The root change is undone at once. The remap that follows starts again from the
            // modeller as root.
            Run(new RiggingRootChangeCommand(modeler.transform, hips));
            Assert.Equal(hips, Rigging.RootBone);
            SetUndo(1, true);
            Assert.Equal(modeler.transform, Rigging.RootBone);

            Run(new BoneWeightCommand(new[] { 0 }, LeftArm, 1f));
            // Remapping to Hips drops the modeller from the bone list, so Hips becomes index 0 and
            // LeftArm index 1. Vertex 0's LeftArm weight follows to index 1, and vertex 1's root
            // weight lands on Hips.
            Run(new RiggingBoneRemapCommand(modeler, hips));

            Assert.Equal(new[] { "Hips", "LeftArm", "RightArm" }, Rigging.AllBonesTransform.Select(b => b.name));
            Assert.Equal(1f, modeler.GetEdMesh().VertexPool.GetBoneWeight(0, 1));
            Assert.Equal(new[] { "LeftArm*1", "Hips*1" }, BuiltWeights().Take(2));
        }

        [Fact]
        public void EnvelopeIsMadeFromTheBoneAndResetAway()
        {
            // The envelope's start is taken from LeftArm's position, and its start radius from
            // RadiusStart.
            Run(new TranslateEnvelopeCommand(modeler, LeftArm) { RadiusStart = 0.3f });
            var envelope = Rigging.RiggingExtraDataCollection[LeftArm].GetExtraData<EnvelopeBoneExtraData>();
            Assert.Equal(new Vector3(-1, 1, 0), envelope.startPosition);
            Assert.Equal(0.3f, envelope.StartRadius);

            Run(new ResetEnvelopeCommand(modeler, LeftArm));
            Assert.Null(Rigging.RiggingExtraDataCollection[LeftArm].GetExtraData<EnvelopeBoneExtraData>());
            SetUndo(1, true);
            // Assert.Same checks that undo restores the very envelope object that was removed, not
            // an equal copy.
            Assert.Same(envelope, Rigging.RiggingExtraDataCollection[LeftArm].GetExtraData<EnvelopeBoneExtraData>());
        }

        [Fact]
        public void SelectingABoneListsItOnce()
        {
            // Setting the flag on the bone itself is enough for SelectedBones to list it, and only
            // once.
            Rigging.BoneTree.RiggingBones[LeftArm].IsSelected = true;
            Assert.Equal(new[] { "LeftArm" }, Rigging.BoneTree.SelectedBones.Select(b => b.transform.name));
        }

        [Fact]
        public void AvatarHumanBoneMapsABoneIntoTheHumanDescription()
        {
            Run(new AvatarHumanBoneCommand(modeler, LeftArm, (int)HumanBodyBones.LeftUpperArm));

            var description = Rigging.GetHumanDescription().Value;
            // The description also lists Hips=Hips, although this test maps only LeftArm.
            Assert.Equal(new[] { "Hips=Hips", "LeftUpperArm=LeftArm" }, description.human.Select(h => $"{h.humanName}={h.boneName}"));
            // The built description has to give a valid Unity human avatar on the modeller's game
            // object.
            Assert.True(AvatarBuilder.BuildHumanAvatar(modeler.gameObject, description).isValid);
        }

        [Fact]
        public void AvatarHumanBoneUndoesAgainAfterARedo()
        {
            Run(new AvatarHumanBoneCommand(modeler, LeftArm, (int)HumanBodyBones.LeftUpperArm));
            Run(new AvatarHumanBoneCommand(modeler, LeftArm, (int)HumanBodyBones.LeftLowerArm));
            // Undo, redo and undo again of the second mapping must each leave the bone's index in
            // step, ending back on LeftUpperArm.
            SetUndo(1, true);
            SetUndo(1, false);
            SetUndo(1, true);
            Assert.Equal((int)HumanBodyBones.LeftUpperArm, Rigging.RiggingExtraDataCollection[LeftArm].GetExtraData<AvatarHumanBoneExtraData>().avatarHumanBoneIndex);
        }

        [Fact]
        public void DataPackKeepsRiggingWeightsAndBoneExtraData()
        {
            Run(new BoneWeightCommand(new[] { 0 }, LeftArm, 1f));
            Run(new TranslateEnvelopeCommand(modeler, LeftArm) { RadiusStart = 0.3f });
            Run(new WritePoseCommand(Rigging, 1));
            Run(new AvatarHumanBoneCommand(modeler, LeftArm, (int)HumanBodyBones.LeftUpperArm));
            modeler.SourceMesh.SetBoneExcludeWeight(RightArm, true);
            // The saved pack holds a weight, an envelope, a pose, an avatar mapping and an
            // exclusion flag, so each is checked after loading.
            var saved = ScriptableObject.CreateInstance<UMXObjectData>();
            Assert.True(UMXObjectDataSerializer.SaveObjectModifierStack(modeler, saved));

            var loaded = NewModeler();
            // The loaded modeller gets the same bone transforms, but no mesh and no rigging. Those
            // come from the pack.
            AddBones(loaded);
            UMXObjectDataSerializer.LoadObject(loaded, saved);
            // The loaded mesh is built before the bind poses of its renderable mesh are counted.
            loaded.Build(true);

            var rigging = loaded.SourceMesh.RiggingData;
            Assert.True(loaded.SourceMesh.EnableRiggingData);
            Assert.Equal(new[] { loaded.name, "Hips", "LeftArm", "RightArm" }, rigging.AllBonesTransform.Select(b => b.name));
            Assert.Equal(new[] { LeftArm, 0, 0, 0 }, MainBones(loaded));
            var arm = rigging.RiggingExtraDataCollection[LeftArm];
            Assert.Equal(0.3f, arm.GetExtraData<EnvelopeBoneExtraData>().StartRadius);
            arm.GetExtraData<PoseBoneExtraData>().Get(1, out var position, out _, out _);
            Assert.Equal(new Vector3(-1, 1, 0), position);
            Assert.Equal((int)HumanBodyBones.LeftUpperArm, arm.GetExtraData<AvatarHumanBoneExtraData>().avatarHumanBoneIndex);
            Assert.True(rigging.RiggingExtraDataCollection[RightArm].GetExtraData<AutoWeightBoneExtraData>().IsExclude);
            // Only the root and LeftArm carry weight, so the built mesh has two bind poses.
            Assert.Equal(2, loaded.GetRenderableMesh().SharedMesh.bindposes.Length);
        }
    }
}
