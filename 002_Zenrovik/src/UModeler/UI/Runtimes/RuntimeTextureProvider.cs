/*
 * Loads textures for the runtime application, which registers this class as its ITextureProvider
 * service. Each lookup tries a high-resolution (@2x) version before the normal one. A size from a
 * high-resolution texture is divided by the application Scale, so both versions report the same
 * size in UI units. Built-in icons prefer a dark-theme variant, and general loads end with a
 * fallback texture. Unity Resources is tried first, and then the GetIcon delegate if one is set.
 */
using UnityEngine;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Runtimes
{
	//============================================================================
	// ■ ITexutreProvider 인터페이스
	//============================================================================
	[ApplicationService(typeof(ITextureProvider), Scope = typeof(RuntimeApplication))]
	class RuntimeTextureProvider : ITextureProvider, IApplicationService
	{
		//========================================================================
		// ● 빌트인 아이콘을 로드한다.
		//========================================================================
		public Texture2D LoadBuiltInIcon(string name, out Size size)
		{
			var texture = LoadBuiltInIconHigh(name);
			if (texture != null)
			{
				// A high-resolution texture reports its size in UI units. For example, a 64x64 @2x
				// icon gives a 32x32 size with Scale 2. This line needs RuntimeApplication to be
				// initialized, because Current throws otherwise.
				size = new Size(texture.width, texture.height) / RuntimeApplication.Current.Scale;
				return texture;
			}
			else
			{
				texture = LoadBuiltInIconLow(name);
				if (texture != null)
				{
					// A normal-resolution texture reports its pixel size as is.
					size = new Size(texture.width, texture.height);
					return texture;
				}
				else
				{
					// When both versions are missing, this logs a warning and returns null with
					// Size.Empty.
					Debug.LogWarning("빌트인 아이콘 경로 '" + name + "' 을(를) 찾을 수가 없습니다.");
					size = Size.Empty;
					return null;
				}
			}
		}

		//========================================================================
		// ● 이미지를 로드한다.
		//========================================================================
		public Texture2D Load(string path, out Size size)
		{
			// Fallback order: the requested path at high, then at low resolution, then the
			// fallback path at high, then at low. Null and Size.Empty come back only when all four
			// fail.
			Texture2D texture = TextureResources.LoadHigh(path);

			if (texture != null)
			{
				size = new Size(texture.width, texture.height) / RuntimeApplication.Current.Scale;
				return texture;
			}
			else
			{
				texture = TextureResources.LoadLow(path);
				if (texture != null)
				{
					size = new Size(texture.width, texture.height);
					return texture;
				}
				else
				{
					texture = TextureResources.LoadHigh(TextureResources.FallbackPath);
					if (texture != null)
					{
						size = new Size(texture.width, texture.height) / RuntimeApplication.Current.Scale;
						return texture;
					}
					else
					{
						texture = TextureResources.LoadLow(TextureResources.FallbackPath);
						if (texture != null)
						{
							size = new Size(texture.width, texture.height);
							return texture;
						}
						else
						{
							size = Size.Empty;
							return null;
						}
					}
				}
			}
		}

		//========================================================================
		// ● 내부 : 빌트인 아이콘 로드
		//========================================================================
		private static Texture2D LoadBuiltInIconHigh(string name)
		{
			// In the dark theme, the name gets a "d_" prefix and that variant is tried first, then
			// the plain name. A name that already starts with "d_" is used as given.
			if (RenderTheme.IsDark && name.StartsWith("d_") == false)
			{
				var texture = LoadIcon("d_" + name, true);
				return texture != null ? texture : LoadIcon(name, true);
			}
			else
			{
				return LoadIcon(name, true);
			}
		}

		private static Texture2D LoadBuiltInIconLow(string name)
		{
			if (RenderTheme.IsDark && name.StartsWith("d_") == false)
			{
				var texture = LoadIcon("d_" + name, false);
				return texture != null ? texture : LoadIcon(name, false);
			}
			else
			{
				return LoadIcon(name, false);
			}
		}

		//========================================================================
		// ● 내부 : 클래스 인스턴스를 검색된(또는 Resources 로드된) 해당 아이콘(Texture2D)으로 설정
		//========================================================================
		private static Texture2D LoadIcon(string iconPath, bool isHigh)
		{
			// High resolution adds "@2x" to the Resources path. The GetIcon delegate gets the
			// plain path and the isHigh flag instead.
			var texture = Resources.Load(isHigh ? iconPath + "@2x" : iconPath, typeof(Texture2D)) as Texture2D;
			if (texture != null)
			{
				return texture;
			}
			else if (TextureResources.GetIcon != null)
			{
				return TextureResources.GetIcon(iconPath, isHigh) as Texture2D;
			}
			else
			{
				return null;
			}
		}

		//========================================================================
		// ● 서비스 인스턴스 생성
		//========================================================================
		object IApplicationService.Create(Application application) => this;
	}
}
