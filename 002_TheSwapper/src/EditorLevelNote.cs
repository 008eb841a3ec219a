/*
 * Editor-only text note that a designer places in a level to leave a message or a task. Outside
 * the editor it removes itself on creation and ignores any text. When an editor and a named level
 * are active, changing the text, assignee, status or task flag schedules a short delayed call that
 * sends a snapshot of the note to the current editor's note list. Removal schedules a matching
 * delete. Text is encrypted when the level file is written and decrypted when it is read, so both
 * directions must use the same key.
 */
using TE;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using TE.Graphics;
using TE.ShaderObjects;
using TE.Interfaces;
using TE.TrueInputManager;
using TE.GameControllers;
using TE.SpecialCharacters;

using AdvanceMath;
using TE.MathStuff;
using TE.Collectibles;
using TE.Physics;

using Color = TE.ColorF;

namespace TheSwapper
{
    [EditorIcon("collectibleword_editoricon")]
    [Editable("EditorLevelNote", EditorImageName = "collectibleword_editoricon", Group = "Debug")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class EditorLevelNote : Entity, IDontFlipXOnEditor
    {
        public EditorLevelNote()
        {
            // Removed at construction when not in the editor, so notes never take part in play.
            if (!Globals.inEditor) this.Remove();

            RenderMoment = RenderMoment.Editor;
            // Note list entries carry UniqueID, so each note needs its own id.
            requiresUniqueId = true;
        }

        /// <summary>
        /// If this instance is true as a task that should be completed.
        /// </summary>
        [Editable("IsTask", DefaultValue = false)]
        public bool IsTask
        {
            get { return isTask; }
            set
            {
                // The old flag is kept because the delayed removal must describe the entry as it
                // was listed before this change; the entry is then re-added with the new value.
                bool isTaskPrev = isTask;
                isTask = value; 
                if (Globals.inEditor && SceneManager.CurrentScene != null && EditorManager.CurrentEditor != null &&
                    SceneManager.CurrentScene != null && SceneManager.CurrentScene.LevelName != null)
                {
                    // Runs 0.01 s later through the scene's DelayManager; the IsRemoved check
                    // skips it if the note was deleted in between.
                    SceneManager.CurrentScene.DelayManager.Create(0.01f, false, false, delegate(Delay d)
                    {
                        if (!IsRemoved)
                        {
                            EditorNoteData data = new EditorNoteData();
                            data.levelKey = SceneManager.CurrentScene.LevelName;
                            data.uniqueId = UniqueID;
                            data.text = Text;
                            data.isTask = isTaskPrev;
                            EditorManager.CurrentEditor.RemoveNote(data);
                            UpdateNoteOnNoteList();
                        }
                    });
                }
            }
        }

        [Editable("Text")]
        public string Text
        {
            get
            {
                // While a level is being saved, the getter returns the encrypted form, so the file
                // never holds the plain note text.
                if (LevelFile.CurrentlySavingLevelToFromFile)
                {
                    return StringEncryption.Encrypt(text, PrivateConfig.EditorStringEncryptionKey);
                }
                return text;
            }
            set
            {
                // Outside the editor the value is dropped and text stays empty.
                if (!Globals.inEditor) return;

                // Pairs with the getter: values read from a level file arrive encrypted and are
                // decrypted before use.
                if (LevelFile.CurrentlyLoadingLevelFromFile > 0)
                {
                    value = StringEncryption.Decrypt(value, PrivateConfig.EditorStringEncryptionKey);
                }
                text = value;
                font.SetCorrection(true);
                var lenTex = font.GetWidth(text);
                var lenTex_y = font.GetHeight(text);
                // The bounding rectangle is sized to the measured text, so selecting the note in
                // the editor matches the string drawn in Draw.
                BoundingShape = new OBRect2D(XPosition, YPosition, lenTex,
                    lenTex_y, lenTex * 0.5f, 0, ZPosition, ZAngle);

                // Forces Z scale interalization
                XScale = XScale;
                YScale = YScale;
                UpdateNoteOnNoteList();
            }
        }

        /// <summary>
        /// Who created this note?
        /// </summary>
        [Editable("Creator", DefaultValue = "")]
        public string Creator
        {
            get;
            set;
        }

        [Editable("AssignedTo", DefaultValue = "")]
        public string AssignedTo
        {
            get { return assignedTo; }
            // Each setter that changes listed data pushes a fresh snapshot to the editor's note
            // list.
            set { assignedTo = value; UpdateNoteOnNoteList(); }
        }

        [Editable("Status", DefaultValue = default(EditorLevelNoteStatus))]
        public EditorLevelNoteStatus Status
        {
            get { return status; }
            set { status = value; UpdateNoteOnNoteList(); }
        }

        public override void Draw()
        {
            font.SetCorrection(true);
            // Drawn centered, offset 20 units on Y from the entity position.
            font.DrawString(text,
                XPosition, YPosition +  20, ZPosition, color, XScale, YScale, ZAngle, TextAlignment.Center);
        }

        private EditorLevelNoteStatus status;
        private bool isTask = false;


        public override void Remove()
        {
            // Skipped while the world is initializing, so entities cleared during setup do not
            // delete entries from the note list.
            if (!WorldManager.IsCurrentlyInitializing && EditorManager.CurrentEditor != null && SceneManager.CurrentScene != null &&
                SceneManager.CurrentScene.LevelName != null)
            {
                // This callback has no IsRemoved check, because base.Remove below has already run
                // by the time it fires.
                SceneManager.CurrentScene.DelayManager.Create(0.01f, false, false, delegate(Delay d)
                {
                    EditorNoteData data = new EditorNoteData();
                    data.levelKey = SceneManager.CurrentScene.LevelName;
                    data.uniqueId = UniqueID;
                    data.text = Text;
                    data.isTask = IsTask;
                    EditorManager.CurrentEditor.RemoveNote(data);
                });
            }

            base.Remove();
        }
        
        private readonly ITextStyle font = Program.Assets.fontDefault;
        private string text = "";
        private readonly string textForProperty = "";
        private readonly string creator = "";
        private string assignedTo = "";
        private readonly Color color = Color.White;
        private readonly float maxAlpha = 0.6f;

        /// <summary>
        /// Builds a full snapshot and hands it to AddOrEditNote after 0.01 s. Values are read when
        /// the callback fires, so several quick edits each queue a callback that sends the latest
        /// state.
        /// </summary>
        private void UpdateNoteOnNoteList()
        {
            if (Globals.inEditor && SceneManager.CurrentScene != null && 
                EditorManager.CurrentEditor != null && SceneManager.CurrentScene != null && 
                SceneManager.CurrentScene.LevelName != null)
            {
                SceneManager.CurrentScene.DelayManager.Create(0.01f, false, false, delegate(Delay d)
                {
                    if (!IsRemoved)
                    {
                        EditorNoteData data = new EditorNoteData();
                        data.assignedTo = assignedTo;
                        data.levelKey = SceneManager.CurrentScene.LevelName;
                        data.uniqueId = UniqueID;
                        data.text = Text;
                        data.status = status;
                        data.isTask = IsTask;
                        EditorManager.CurrentEditor.AddOrEditNote(data);
                    }
                });
            }
        }

        /// <summary>
        /// Editor X flips are ignored, and IsXPosFlipped reports true.
        /// </summary>
        public void OnFlipXScale()
        {
        }

        public bool IsXPosFlipped
        {
            get { return true; }
        }
    }
}
