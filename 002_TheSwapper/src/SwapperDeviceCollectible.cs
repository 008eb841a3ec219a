/*
 * A level marker that, on Init, creates a collectable SwapperDevice at its position and then
 * removes itself. The device is spawned when the player has no SwapperDevice progress key or when
 * ItemId is positive. It takes over the marker's angle, trigger group, entity group, enabled state
 * and ItemId. Trigger targets added later are passed on to the spawned device. On the map the
 * marker draws an icon and a blue light ring, shown only while the player lacks the device.
 */
#region
using System;
using System.Collections.Generic;
using System.Reflection;
using TE;
using TE.Physics;
using TE.Graphics;
using AdvanceMath;

#endregion
namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("SwapperDeviceCollectible", Info = "When collided gives the player the swapper device.", EditorImageName = "swapperdevice", Group = "Dynamic:Collectables")]
    [EditorIcon("swapperdevice", Scale = 1f)]
    public class SwapperDeviceCollectible : Entity, IInitializable, ITrigger, IMapRenderableObject
    {
        [ FieldStaticInit("map_attentionicon")]
        static ITexture texMapIcon;

		[ FieldStaticInit("map_swapperdevice")]
        static TranslatedString strMapDescription;

        public SwapperDeviceCollectible()
        {
            // In the editor the marker gets custom behaviour that forbids scaling.
            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        private readonly List<ITriggable> triggables = new List<ITriggable>();
        private SwapperDevice item;


        #region Properties
        [Editable("ItemId")]
        public int ItemId { get; set; }
        #endregion
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // For example, a player who already has the device gets nothing from a marker with
            // ItemId 0, but a marker with ItemId 1 still spawns one.
            if (ItemHelper.HasItemProgressKey(typeof (SwapperDevice)) == false || ItemId > 0)
            {
                item = new SwapperDevice((GameControllerBaseImpl) gameControllerThatInitializes, Position, (PhysicsCollisionGroup.Collectables), false, null);
                item.ZAngle = ZAngle;
                item.MakeCollectable();
                item.TriggerGroupName = TriggerGroupName;
                item.EntityGroup = EntityGroup;
                item.Enabled = Enabled;
                item.ItemId = ItemId;
            }
            // The marker removes itself whether or not a device was made.
            Remove();
        }

        #region Properties

        [Editable("OnCollectTriggerGroupName")]
        public string TriggerGroupName { get; set; }

        public string InvertedTriggerGroupName
        {
            get { return ""; }
            set { }
        }

        public void AddEntityToTrigger(ITriggable entity)
        {
            // With no spawned device, added trigger targets are dropped.
            if (item != null)
            {
                item.AddEntityToTrigger(entity);
            }
        }

        public void AddEntityToInvertedTrigger(ITriggable entity)
        {
        }

        public void InitTrigger()
        {
        }

        #endregion

        // Map
        public Vector2D RenderPosOnMap { get; set; }
        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            float colorAlpha = data.color.A;

            float iconScaleMul = 1f;
            // The icon scale is 0.3 times the map's scale multiplier.
            float iconScale = 0.3f*data.scaleMult*iconScaleMul;

            // Alpha is tripled and capped at 1: a map alpha of 0.2 gives 0.6, and 0.5 or more
            // gives 1.
            ColorF colorIcon = new ColorF(1,
                                          1,
                                          1,
                                          Math.Min(colorAlpha*3f,
                                                   1));
            texMapIcon.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, iconScale, iconScale, colorIcon, BlendingMode.Additive);

            ColorF lightColor = ColorF.DodgerBlue;
            lightColor.A = Math.Min(colorAlpha*3f, 1);

            ColorF lightColorRing = lightColor;
            // The ring uses the map data's ring alpha and radius.
            lightColorRing.A = data.lightRingAlpha;
            MapRenderer.DrawLightRing(lightColorRing, RenderPosOnMap, data.lightRingRadius);
        }

        public string Description
        {
            get { return strMapDescription; }
        }

        public MapRenderableObjectInfo Info { get; set; }


        public bool ShouldBeVisibleOnMap
        {
            // Shown on the map only while the SwapperDevice progress key is absent.
            get { return !ItemHelper.HasItemProgressKey(typeof(SwapperDevice)); }
        }
    }
}
