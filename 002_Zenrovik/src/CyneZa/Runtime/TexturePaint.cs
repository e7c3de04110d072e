/*
 * Per-channel texture-paint settings (active flag, color, fill texture and scalar value), plus a
 * fixed table of defaults for the standard material channels. The static Find helper looks a
 * channel up in a given list. When the channel is missing, it falls back to the default entry and
 * can append a copy of it, and the SetValue/SetActive helpers build on that. Property setters go
 * through a PropertiesObject whose change notifications the constructor forwards to
 * PropertyChanged. The collection type keeps channel names unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Models;
using UnityEngine;
using System.ComponentModel;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable, UMPropertyGroup]
	public class TexturePaintProperty : INotifyPropertyChanged, ICloneable
	{
		[SerializeField]
		private bool active = true;
		public string channel;
		public bool IsActive
		{
			get => active;
			set
			{
				// Setters route through obj.SetField, and the constructor forwards obj's change
				// callbacks to this object's PropertyChanged.
				obj.SetField(ref active, value);
			}
		}
		public Color color = Color.white;
		public Texture filltexture;
		[UMProperty(DisplayName = "Texture", Category = "Texture")]
		[AffectsSceneView]
		public Texture FillTexture
		{
			get => filltexture;
			set
			{
				obj.SetField(ref filltexture, value);
			}
		}
		[UMProperty(Category = "ColorChannel")]
		[AffectsSceneView]
		public Color Color
		{
			get => color;
			set
			{
				obj.SetField(ref color, value);
			}
		}
		[UMProperty(Category = "AlphaChannel")]
		[ValidationRange(0f, 1f)]
		[ColorIntensityEditor]
		[AffectsSceneView]
		public float Value
		{
			get => value;
			set
			{
				obj.SetField(ref this.value, value);
			}
		}
		/// <summary>
		/// Defaults to 1; the Value property keeps it in the 0 to 1 range through its validation
		/// attribute.
		/// </summary>
		public float value = 1f;
		public TexturePaintProperty Clone()
		{
			// The copy takes the field values but gets its own PropertiesObject and has no
			// PropertyChanged subscribers.
			return new TexturePaintProperty() { channel = channel, active = active, color = color, value = value, filltexture = filltexture };
		}
		internal void Deserialize(string channel, bool active, Color32 color, float value, Texture texture)
		{

			this.channel = channel;
			this.active = active;
			// The Color32 argument is converted to Color through Unity's implicit conversion.
			this.color = color;
			this.value = value;
			this.filltexture = texture;
		}
		
		/// <summary>
		/// The search in the given list comes first. If the name is missing there, the matching
		/// DefaultValue entry is used. With create set, a clone of that entry is appended and
		/// returned. Without it, the shared default instance itself is returned. A name found in
		/// neither list gives null.
		/// </summary>
		public static TexturePaintProperty Find( IList<TexturePaintProperty> properties, string name, bool create = false )
		{
			if (properties == null)
				return null;

			for( int i = 0; i < properties.Count; i++ )
			{
				if( properties[i].channel == name )
					return properties[i];
			}
			TexturePaintProperty find = Find( DefaultValue, name, false );
			if ( find != null && create )
			{
				var item = find.Clone();
				properties.Add(item);
				return item;
			}
			return find;
		}
		public static void SetChannel( IList<TexturePaintProperty> properties, string name, System.Object value )
		{
			// Like the SetValue helpers below, this writes the field directly rather than through
			// the property setter, so no PropertyChanged event is raised.
			TexturePaintProperty property = TexturePaintProperty.Find( properties, name, true);
			property.active = true;
		}
		public static void SetValue( IList<TexturePaintProperty> properties, string name, Color color )
		{
			TexturePaintProperty property = TexturePaintProperty.Find( properties, name, true );
			property.color = color;
		}
		public static void SetValue( IList<TexturePaintProperty> properties, string name, Texture texture )
		{
			TexturePaintProperty property = TexturePaintProperty.Find( properties, name, true );
			property.filltexture = texture;
		}
		public static void SetValue( IList<TexturePaintProperty> properties, string name, float value )
		{
			TexturePaintProperty property = TexturePaintProperty.Find( properties, name, true );
			property.value = value;
		}
		public static void SetActive( IList<TexturePaintProperty> properties, string name, bool active )
		{
			TexturePaintProperty property = TexturePaintProperty.Find( properties, name, true );
			property.active = active;
		}

		/// <summary>
		/// The defaults for the seven standard channels. Only Albedo starts active. Normal's color
		/// encodes a flat tangent-space normal, and Emission starts black.
		/// </summary>
		public static List<TexturePaintProperty> DefaultValue = new List<TexturePaintProperty>()
			{
				new TexturePaintProperty(){ channel="Albedo", active=true },
				new TexturePaintProperty(){ channel="Metallic", value=0.5f, active=false },
				new TexturePaintProperty(){ channel="Smoothness", value=0.5f, active=false },
				new TexturePaintProperty(){ channel="Normal", color=new Color(0.5f,0.5f,1.0f,1), active=false },
				new TexturePaintProperty(){ channel="Height", value=1.0f, active=false },
				new TexturePaintProperty(){ channel="Occlusion", value=1.0f, active=false },
				new TexturePaintProperty(){ channel="Emission", color=new Color(0,0,0,1), active=false },
			};
		
		public static IReadOnlyDictionary<string, TexturePaintProperty> DefaultProperties { get; } = 
			DefaultValue.ToDictionary(item=>item.channel);

		/// <summary>
		/// Built lazily on first access as clones of the defaults, so brush edits never change
		/// DefaultValue.
		/// </summary>
		private static List<TexturePaintProperty> brushValue;
		public static List<TexturePaintProperty> BrushValue =>
			brushValue ?? (brushValue = DefaultValue.Select(item=>item.Clone()).ToList());

		/// <summary>
		/// Being a static initializer, this touches BrushValue while the class initializes, so the
		/// brush list exists from then on.
		/// </summary>
		public static IReadOnlyDictionary<string, TexturePaintProperty> BrushProperties { get; } =
			BrushValue.ToDictionary(item=>item.channel);

		private readonly PropertiesObject obj;
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}
		
		public TexturePaintProperty()
		{
			obj = new PropertiesObject(this);
			obj.PropertyChanged += InvokePropertyChangedEvent;
		}
		
		protected void InvokePropertyChangedEvent(string propertyName)
				=> OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

		
		#region ICloneable impl.
		object ICloneable.Clone()
			=> Clone();
		#endregion
	}

	public sealed class TexturePaintPropertyCollection : Collections.BindableCollection<TexturePaintProperty>
	{
		public TexturePaintPropertyCollection(IList<TexturePaintProperty> propertyList) : base(propertyList)
		{
		}

		public bool Contains( string channelName )
			=> this.Any(item => item.channel == channelName);

		/// <summary>
		/// Every insertion path goes through InsertItem, so a second property with the same channel
		/// name is rejected with an ArgumentException.
		/// </summary>
		protected override void InsertItem(int index, TexturePaintProperty item)
		{
			if( Contains( item.channel ) )
				throw new ArgumentException($"Property '{item.channel}' cannot be added because it is in a collection.");
			
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Removes the first property whose channel matches and reports whether one was found.
		/// </summary>
		public bool 
			Remove( string channelName )
		{
			for(int i=0;i<Count;i++)
			{
				if( this[i].channel == channelName )
				{
					RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses LINQ First, which throws InvalidOperationException when no property has that
		/// channel name.
		/// </summary>
		public TexturePaintProperty this[string channelName]
			=> this.First(property => property.channel == channelName);
	}
}
