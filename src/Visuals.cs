/*
 * Builds the recoloured look of the UES radio equipment at runtime from existing game assets.
 * RadioPrefab clones a model and swaps each material for a copy whose textures go through Copy and
 * RadioTexture, which repaint the pixels and stamp a label with Text. Pickup uses that path for
 * the world model, while AddDisplays walks every body's display rules, clones each follower prefab
 * the same way and registers the clones under Plugin.Equipment. Icon repaints a sprite on its own,
 * and LineMaterial lazily builds a tinted laser material. The static dictionaries carry work
 * across calls, so each source material, texture and display prefab is converted once.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
namespace UESOrbitalBombardment;
internal static class Visuals {
 static Material lineMaterial;
 /// <summary>
 /// Maps each original material to its recoloured copy; entries are never removed, so every clone
 /// built later reuses the same copies.
 /// </summary>
 static readonly Dictionary<Material, Material> RadioMaterials=[];
 /// <summary>
 /// Keyed by texture plus the emission flag, because a texture used as both diffuse and emission
 /// needs two different repaints.
 /// </summary>
 static readonly Dictionary<(Texture,bool), Texture2D> RadioTextures=[];
 /// <summary>
 /// Maps a source display prefab to its radio clone, so bodies whose rules share a prefab also
 /// share one clone.
 /// </summary>
 static readonly Dictionary<GameObject, GameObject> RadioDisplays=[];
 /// <summary>
 /// Built on first access from a copy of the airstrike laser material, with every texture slot it
 /// has filled with plain white so the line shows only the light blue tint. The Unity null check
 /// also rebuilds it if the cached material has been destroyed.
 /// </summary>
 internal static Material LineMaterial{get{if(lineMaterial)return lineMaterial;lineMaterial=new(Plugin.Load<Material>("RoR2/Base/Captain/matCaptainAirstrikeAltLaser.mat")){name="UESRadiusMaterial"};foreach(var property in new[]{"_MainTex","_Cloud1Tex","_Cloud2Tex","_RemapTex"})if(lineMaterial.HasProperty(property))lineMaterial.SetTexture(property,Texture2D.whiteTexture);if(lineMaterial.HasProperty("_TintColor"))lineMaterial.SetColor("_TintColor",new Color(.25f,.85f,1));return lineMaterial;}}
 /// <summary>
 /// Builds the world pickup model by passing the given prefab through RadioPrefab under a fixed
 /// clone name.
 /// </summary>
 internal static GameObject Pickup(GameObject source)=>RadioPrefab(source,"PickupUESOrbitalBombardment");
 /// <summary>
 /// Clones without network registration, then replaces each non-null shared material with its
 /// cached copy, which gets a white base colour, light blue emission colour and emission power
 /// 0.65. For ItemDisplay components a cloned rendererInfos array is rewritten so defaultMaterial
 /// is the new material with its address cleared, and elite recolouring is turned off so the
 /// repaint stays visible.
 /// </summary>
 static GameObject RadioPrefab(GameObject source,string name){var clone=source.InstantiateClone(name,false);foreach(var renderer in clone.GetComponentsInChildren<Renderer>(true)){var materials=renderer.sharedMaterials;for(var i=0;i<materials.Length;i++)if(materials[i]){var original=materials[i];if(!RadioMaterials.TryGetValue(original,out var radio)){radio=new(original){name="UES_"+original.name};if(original.HasProperty("_MainTex")&&original.GetTexture("_MainTex"))radio.SetTexture("_MainTex",RadioTexture(original.GetTexture("_MainTex"),false));if(original.HasProperty("_EmTex")&&original.GetTexture("_EmTex"))radio.SetTexture("_EmTex",RadioTexture(original.GetTexture("_EmTex"),true));if(radio.HasProperty("_Color"))radio.SetColor("_Color",Color.white);if(radio.HasProperty("_EmColor"))radio.SetColor("_EmColor",new(.35f,.85f,1));if(radio.HasProperty("_EmPower"))radio.SetFloat("_EmPower",.65f);RadioMaterials.Add(original,radio);}materials[i]=radio;}renderer.sharedMaterials=materials;}foreach(var view in clone.GetComponentsInChildren<ItemDisplay>(true))if(view.rendererInfos!=null){var infos=(CharacterModel.RendererInfo[])view.rendererInfos.Clone();for(var i=0;i<infos.Length;i++)if(infos[i].renderer&&infos[i].renderer.sharedMaterial){infos[i].defaultMaterial=infos[i].renderer.sharedMaterial;infos[i].defaultMaterialAddress=null;}view.rendererInfos=infos;view.canBeEliteRecolored=false;}return clone;}
 /// <summary>
 /// Results are cached per texture and slot, so shared textures are recoloured once. The fixed rows
 /// 108..190 and columns 85..253, and the column bands below 15, 32 and 54, index raw pixels. The
 /// source must be wider than 253 and taller than 190 or the writes run out of range.
 /// </summary>
 static Texture2D RadioTexture(Texture source,bool emission){if(RadioTextures.TryGetValue((source,emission),out var cached))return cached;var texture=Copy(source);texture.name=emission?"UESRadioEmission":"UESRadioDiffuse";var pixels=texture.GetPixels();for(var y=0;y<texture.height;y++)for(var x=0;x<texture.width;x++){var i=y*texture.width+x;var color=pixels[i];var brightness=Mathf.Max(color.r,Mathf.Max(color.g,color.b));if(emission)pixels[i]=new(brightness*.08f,brightness*.25f,brightness*.32f,color.a);else if(x<15)pixels[i]=Color.Lerp(new(.025f,.04f,.05f),new(.42f,.4f,.32f),Mathf.Clamp01(brightness*2.8f));else if(x<32)pixels[i]=Color.Lerp(new(.008f,.018f,.035f),new(.085f,.13f,.2f),Mathf.Clamp01(brightness*1.9f));else if(x<54)pixels[i]=new(brightness*.28f,brightness*.9f,brightness,color.a);}for(var y=108;y<=190;y++)for(var x=85;x<=253;x++)pixels[y*texture.width+x]=emission?new(.015f,.08f,.1f):new(.025f,.1f,.14f);var ink=emission?new Color(.25f,.7f,.8f):new Color(.9f,.96f,.9f);Text(pixels,texture.width,"UES",136,181,4,ink);Text(pixels,texture.width,"ORBITAL",128,142,2,ink);Text(pixels,texture.width,"LINK READY",140,120,1,ink);texture.SetPixels(pixels);texture.Apply(true,false);RadioTextures.Add((source,emission),texture);return texture;}
 /// <summary>
 /// Game textures are often not CPU-readable, so the source is blitted into a temporary render
 /// texture and read back into a new mipmapped Texture2D. The finally block restores the previously
 /// active render texture and releases the temporary one even if reading fails.
 /// </summary>
 static Texture2D Copy(Texture source){var previous=RenderTexture.active;var copy=RenderTexture.GetTemporary(source.width,source.height,0,RenderTextureFormat.ARGB32);try{Graphics.Blit(source,copy);RenderTexture.active=copy;var readable=new Texture2D(source.width,source.height,TextureFormat.RGBA32,true){filterMode=source.filterMode,wrapMode=source.wrapMode};readable.ReadPixels(new(0,0,source.width,source.height),0,0);readable.Apply();return readable;}finally{RenderTexture.active=previous;RenderTexture.ReleaseTemporary(copy);}}
 /// <summary>
 /// Each glyph is a 35-character mask of 7 rows by 5 columns, picked by its character's position in
 /// the lookup string; any other character throws. Rows are drawn downward from top because texture
 /// rows count up from the bottom, each set cell fills a scale-by-scale block, and the cursor
 /// advances 6 cells. For "UES" at x 136 and scale 4, letters start at 136, 160 and 184, and rows
 /// span 181 down to 154.
 /// </summary>
 static void Text(Color[] pixels,int width,string text,int x,int top,int scale,Color ink){var glyphs=new[]{"01110100011000111111100011000110001","11110100011000111110100011000111110","11110100011000110001100011000111110","11111100001000011110100001000011111","11111001000010000100001000010011111","10001100101010011000101001001010001","10000100001000010000100001000011111","10001110011010110011100011000110001","01110100011000110001100011000101110","11110100011000111110101001001010001","01111100001000001110000010000111110","11111001000010000100001000010000100","10001100011000110001100011000101110","10001100010101000100001000010000100","00000000000000000000000000000000000"};foreach(var c in text){var glyph="ABDEIKLNORSTUY ".IndexOf(c);if(glyph<0)throw new System.InvalidOperationException("Missing radio stencil character: "+c);for(var row=0;row<7;row++)for(var column=0;column<5;column++)if(glyphs[glyph][row*5+column]=='1')for(var sy=0;sy<scale;sy++)for(var sx=0;sx<scale;sx++)pixels[(top-row*scale-sy)*width+x+column*scale+sx]=ink;x+=6*scale;}}
 /// <summary>
 /// Reads only the sprite's textureRect out of a blit of the whole texture, so an atlas sprite
 /// yields just its own pixels. For example (0.2, 0.8, 0.3) fails the orange test, counts as green
 /// and becomes (0.144, 0.64, 0.8). The result is a new sprite with a centred pivot, and the active
 /// render texture is restored as in Copy.
 /// </summary>
 internal static Sprite Icon(Sprite source){var previous=RenderTexture.active;var rect=source.textureRect;var full=RenderTexture.GetTemporary(source.texture.width,source.texture.height,0,RenderTextureFormat.ARGB32);try{Graphics.Blit(source.texture,full);RenderTexture.active=full;var cropped=new Texture2D((int)rect.width,(int)rect.height,TextureFormat.RGBA32,false);cropped.ReadPixels(rect,0,0);
 // Keep the orange parts, map the bright-green glyph into UES light blue
 // and tint the rest.
 var pixels=cropped.GetPixels();for(var i=0;i<pixels.Length;i++){var pixel=pixels[i];if(pixel.r>.55f&&pixel.g>.25f&&pixel.g<pixel.r*.85f&&pixel.b<pixel.g*.7f)continue;var brightness=Mathf.Max(pixel.r,Mathf.Max(pixel.g,pixel.b));if(pixel.g>pixel.b*2&&pixel.g>.3f)pixels[i]=new(brightness*.18f,brightness*.8f,brightness,pixel.a);else if(pixel.g>pixel.r*1.05f&&pixel.g>pixel.b*1.05f){var background=Color.Lerp(new(.4f,.43f,.42f),new(.95f,.93f,.82f),Mathf.Clamp01(brightness*2.5f));background.a=pixel.a;pixels[i]=background;}else pixels[i]=new(brightness*.34f,brightness*.57f,brightness*.78f,pixel.a);}cropped.SetPixels(pixels);cropped.Apply();cropped.name="texUESOrbitalBombardmentIcon";return Sprite.Create(cropped,new(0,0,cropped.width,cropped.height),new(.5f,.5f));}finally{RenderTexture.active=previous;RenderTexture.ReleaseTemporary(full);}}
 /// <summary>
 /// Each ItemDisplayRuleSet is handled once even when several bodies share it, and sets with no
 /// Plugin.Radio rules are skipped. The rules are cloned before editing so the Plugin.Radio group
 /// keeps its own array, and the return value counts the rule sets that received a Plugin.Equipment
 /// group.
 /// </summary>
 internal static int AddDisplays(){var count=0;var seen=new HashSet<ItemDisplayRuleSet>();foreach(var body in BodyCatalog.allBodyPrefabs)foreach(var model in body.GetComponentsInChildren<CharacterModel>(true)){var rules=model.itemDisplayRuleSet;if(!rules||!seen.Add(rules))continue;var group=rules.GetEquipmentDisplayRuleGroup(Plugin.Radio.equipmentIndex);var copies=group.rules!=null?(ItemDisplayRule[])group.rules.Clone():null;if(copies==null||copies.Length==0)continue;
 // A rule may hold only an addressable key, which is loaded when the direct prefab is unset and
 // the key is valid.
 for(var i=0;i<copies.Length;i++){var display=copies[i].followerPrefab;if(!display&&copies[i].followerPrefabAddress!=null&&copies[i].followerPrefabAddress.RuntimeKeyIsValid())display=Plugin.Load<GameObject>(copies[i].followerPrefabAddress.RuntimeKey);
 // Rules whose prefab still cannot be resolved keep their original values. The address is cleared
 // so the rule refers only to the cloned prefab, and GenerateRuntimeValues runs after
 // SetDisplayRuleGroup so the new group enters the set's runtime data.
 if(!display)continue;if(!RadioDisplays.TryGetValue(display,out var radio)){radio=RadioPrefab(display,"DisplayUES_"+display.name);RadioDisplays.Add(display,radio);}copies[i].followerPrefab=radio;copies[i].followerPrefabAddress=null;}rules.SetDisplayRuleGroup(Plugin.Equipment,new DisplayRuleGroup{rules=copies});rules.GenerateRuntimeValues();count++;}return count;}
}
