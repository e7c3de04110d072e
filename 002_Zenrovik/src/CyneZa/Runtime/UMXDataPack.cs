/*
 * Wraps the version-1 editable mesh data pack so it can be written with MessagePack under integer
 * key 0.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using Zenrovik.CyneZa.Runtime.DataPackV1;

namespace Zenrovik.CyneZa.Runtime {

	[MessagePackObject(false)]
	public struct UMXDataPack {
		[Key(0)]
		public CyneZaEditableMeshDataPack modelerXEditableMeshDataPack;

		/// <summary>
		/// Always builds a new pack, so nothing from an earlier serialization is kept.
		/// </summary>
		public void Serialize(CyneZaEditableMesh modelerMesh) {
			this.modelerXEditableMeshDataPack = new DataPackV1.CyneZaEditableMeshDataPack();
			this.modelerXEditableMeshDataPack.Serialize(modelerMesh);
		}

		/// <summary>
		/// Requires a pack that was serialized or deserialized earlier; the mesh is passed by ref
		/// so the inner pack can fill in or replace it.
		/// </summary>
		public void Deserialize(ref CyneZaEditableMesh modelerMesh) {
			UnityEngine.Debug.Assert(this.modelerXEditableMeshDataPack != null);
			this.modelerXEditableMeshDataPack.Deserialize(ref modelerMesh);
		}
	}
}
