/*
 * Draws a debug overlay of performance graphs and recent log lines, switched by keyboard
 * shortcuts. Update samples engine and audio metrics into the graphs whenever debug mode is on or
 * the state is not Hidden. It then reads the K and Ctrl+F1..F5 keys to change the static state and
 * sets every graph's visibility from that state. Draw shows the general log in the TextLog and
 * TextGraphLog states. OnMessageAdded fills two bounded static lists, so all instances share the
 * messages, while only the first instance constructed registers with Log.
 */
#region Using Statements
using System.Collections.Generic;

using AdvanceMath;

using TE;
#endregion

namespace TheSwapper
{
    /// <summary>
    /// Debug overlay that shows performance graphs and the latest log messages.
    /// </summary>
    public class DebugHud : HudEntity, ILogMessageListener
    {
    	const int SPECTRUM_DATA_LENGTH = 64;
    	/// <summary>
    	/// Cap for each message list: OnMessageAdded drops the oldest message past it, and Draw
    	/// reserves room for this many lines.
    	/// </summary>
    	const int DEBUG_MESSAGES_MAX_COUNT = 12;
    	
    	/// <summary>
    	/// Scratch buffers passed to GetCurrentMaxVolumeDb each frame; they are static, so all
    	/// instances share them.
    	/// </summary>
    	static readonly float[] SPECTRUM_DATA_LEFT = new float[SPECTRUM_DATA_LENGTH];
    	static readonly float[] SPECTRUM_DATA_RIGHT = new float[SPECTRUM_DATA_LENGTH];
    	
    	/// <summary>
    	/// Hidden and Nothing both hide graphs and text, but metrics are still sampled in Nothing,
    	/// and Draw returns early only for Hidden.
    	/// </summary>
    	public enum State
    	{
    		Hidden,
    		TextGraphLog,
    		TextLog,
    		Text,
    		Nothing
    	}
    	
        private readonly GraphVisualizer fpsGraph;
        private readonly GraphVisualizer drawCallGraph;
        private readonly GraphVisualizer gpuMemGraph;
        private readonly GraphVisualizer gpuMemVBOGraph;
        private readonly GraphVisualizer renderedEntityGraph;
        private readonly GraphVisualizer updatedEntityGraph;
        private readonly GraphVisualizer updateTimeGraph;
        private readonly GraphVisualizer renderTimeGraph;
        private readonly GraphVisualizer volumeMeterGraph;
        
        /// <summary>
        /// Every visualizer in creation order; Update sets their visibility together.
        /// </summary>
        private readonly List<GraphVisualizer> graphs = new List<GraphVisualizer>();
        
        private readonly ITextStyle font = Program.Assets.fontDefault;
        private readonly IInputStream input;
        
        /// <summary>
        /// Static, so the chosen state is shared by all instances and outlives any single HUD.
        /// </summary>
        private static State state = State.Hidden;
        private static readonly List<string> debugMessageList = new List<string>(DEBUG_MESSAGES_MAX_COUNT);
        private static readonly List<string> debugMessageListMoods = new List<string>(DEBUG_MESSAGES_MAX_COUNT);
        
    	/// <summary>
    	/// Ensures only the first DebugHud constructed is added as a log listener.
    	/// </summary>
    	private static bool isAddedAsDebugMessageListener;
        
        
        /// <summary>
        /// Creates a new DebugHUD entity.
        /// </summary>
        public DebugHud()
        {
        	if (!isAddedAsDebugMessageListener)
        	{
	        	Log.AddLogMessageListener(this);
	        	isAddedAsDebugMessageListener = true;
        	}
        	
        	// Create visualizers
        	float posX = 10f;
			float posY = 50f;
			float posDiff = 70f;
        	
        	int dataSpan = 150;
        	
        	// Each call places a graph at posY and advances it by 70: FPS at y=50, Rendered
        	// Entities at 120, and so on down to Volume dB at 50 + 8*70 = 610.
        	fpsGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, true, 3, "FPS");
        	renderedEntityGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, false, 0, "Rendered Entities");
            updatedEntityGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, false, 0, "Updated Entities");
            drawCallGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, true, 0, "Draw Calls");
            // The two GPU memory graphs use a 100-sample span instead of 150.
            gpuMemGraph = AddGraphVisualizer(posX, ref posY, posDiff, 100, false, 3, "GPU Total MB");
            gpuMemVBOGraph = AddGraphVisualizer(posX, ref posY, posDiff, 100, false, 3, "GPU VBO MB");
            
            updateTimeGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, true, 5, "UpdateTime");
            renderTimeGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, true, 5, "RenderTime");
            
            volumeMeterGraph = AddGraphVisualizer(posX, ref posY, posDiff, dataSpan, true, 5, "Volume dB");
            // Values for this graph are treated as decibels, with the clip level at -0.6.
            volumeMeterGraph.IsDBMeter = true;
            volumeMeterGraph.DBMeterClip = -0.6f;
            
            input = InputManager.GetInput(0);
        }
        
        public State CurrentState
        {
        	get
        	{
        		return state;
        	}
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);

            // Sampling depends on the config flag or on any state other than Hidden, including
            // Nothing, where nothing is drawn.
            if (PrivateConfig.DebugModeEnabled || state != State.Hidden)
            {
                fpsGraph.UpdateData(Globals.RenderWindow.AverageFps);
                renderedEntityGraph.UpdateData(GameStateController.RenderedEntityCount);
				updatedEntityGraph.UpdateData(GameStateController.UpdatedEntityCount);
				
                // Converts bytes to megabytes by dividing twice by 1024: textures plus VBOs
                // totalling 52428800 bytes plot as 50.
                gpuMemGraph.UpdateData((GraphicsManager.GPUTextureMemoryUsedBytes + GraphicsManager.GPUVBOMemoryUsedBytes) / 1024f / 1024f);
               	gpuMemVBOGraph.UpdateData(GraphicsManager.GPUVBOMemoryUsedBytes / 1024f / 1024f);
               	
               	drawCallGraph.UpdateData(GraphicsManager.Renderer.PreviousFrameDrawCallCount);
               	
               	updateTimeGraph.UpdateData(GameStateController.updateTime);
               	renderTimeGraph.UpdateData(Globals.RenderWindow.RenderTime);
               	
               	volumeMeterGraph.UpdateData(SoundManager.Core.GetCurrentMaxVolumeDb(SPECTRUM_DATA_LEFT, SPECTRUM_DATA_RIGHT, SPECTRUM_DATA_LENGTH));
            }

        	// K only flips between Nothing and Hidden: from Nothing it goes to Hidden, and from
        	// any other state it goes to Nothing. The mouse must be inside the window.
        	if (input.KeyboardState.IsJustPressed(Key.K) && Globals.RenderWindow.IsMouseInWindow)
        	{
        		if (state == State.Nothing)
        			state = State.Hidden;
        		else
        			state = State.Nothing;
        	}
            
            // Hide or show debug text
            if (input.KeyboardState.IsDown(Key.LeftCtrl) && Globals.RenderWindow.IsMouseInWindow)
            {
                // Ctrl+F1 to F5 are checked in an else-if chain, so only the first matching key
                // applies in a frame.
                if (input.KeyboardState.IsJustPressed(Key.F1))
                {
                    state = State.TextGraphLog;
                }
                else if (input.KeyboardState.IsJustPressed(Key.F2))
                {
                    state = State.TextLog;
                }
                else if (input.KeyboardState.IsJustPressed(Key.F3))
                {
                    state = State.Text;
                }
                else if (input.KeyboardState.IsJustPressed(Key.F4))
                {
                	state = State.Nothing;
                }
                else if (input.KeyboardState.IsJustPressed(Key.F5))
                {
                	state = State.Hidden;
                }
            }
            
            bool isGraphVisible = false;
        	bool isTextVisible = false;
            
            // TextLog and Text give the same visibility here; they differ only in Draw, where only
            // TextLog draws the log.
            switch (state)
            {
            	case State.TextLog:
            		isGraphVisible = false;
            		isTextVisible = true;
            		break;
            	
            	case State.Text:
            		isGraphVisible = false;
            		isTextVisible = true;
            		break;
            		
            	case State.Nothing:
            		isGraphVisible = false;
            		isTextVisible = false;
            		break;
            		
            	case State.Hidden:
            		isGraphVisible = false;
            		isTextVisible = false;
            		break;
            		
            	case State.TextGraphLog:
            		isGraphVisible = true;
            		isTextVisible = true;
            		break;
            }

			// Show or hide
            foreach (GraphVisualizer gv in graphs)
            {
            	// IsVisible follows the text flag and GraphVisible follows the graph flag, so
            	// plots appear only in TextGraphLog.
            	gv.IsVisible = isTextVisible;
            	gv.GraphVisible = isGraphVisible;
            }
        }
        
        public override void Draw()
        {
            if (state == State.Hidden)
            {
                return;
            }

            // Draw text log if necessary
            if (state == State.TextLog || state == State.TextGraphLog)
            {
                float lineHeight = 20f;
                float textScale = 0.3f;
                float textX = 200f;
                // Starts high enough for a full list plus a 60-unit margin: 12*20 + 60 = 300, so
                // with a projection height of 720 the first line is at y=420.
                float textY = Globals.RenderWindow.ProjectionSize.Y - lineHeight * DEBUG_MESSAGES_MAX_COUNT - 60f;

	            font.SetCorrection(true);
	            
                int count = debugMessageList.Count;
                for (int i = 0; i < count; i++)
                {
                    font.DrawString(debugMessageList[i], textX, textY, 0f, ColorF.White, textScale, textScale, 0f);
                    textY += lineHeight;
                }

                // The mood list is drawn separately from y=60, and only in audio debug mode.
                if (PrivateConfig.DebugAudioModeEnabled)
                {
                    textY = 60f;
                    count = debugMessageListMoods.Count;
                    for (int i = 0; i < count; i++)
                    {
                        font.DrawString(debugMessageListMoods[i], textX, textY, 0f, ColorF.White, textScale, textScale, 0f);
                        textY += lineHeight;
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates the graph at the caller's current ypos, registers it in graphs and advances ypos
        /// through the ref by yposDiff.
        /// </summary>
        private GraphVisualizer AddGraphVisualizer(float xpos, ref float ypos, float yposDiff, int dataSpan, bool showAverage, int decimalsVisible, string name)
        {
        	GraphVisualizer gv = new GraphVisualizer(xpos, ypos, dataSpan, showAverage, decimalsVisible, name);
            graphs.Add(gv);
            ypos += yposDiff;
            return gv;
        }
            
		/// <summary>
		/// Ignored unless debug mode is on. In audio debug mode only Moods and MoodsShock messages
		/// are kept. MoodsShock goes to the mood list and every other kept level goes to the
		/// general list.
		/// </summary>
		public void OnMessageAdded(string message, DebugLevel debugLevel)
		{
			if (!PrivateConfig.DebugModeEnabled) {
				return;
			}
            bool isDebugMood = debugLevel == DebugLevel.Moods || debugLevel == DebugLevel.MoodsShock;
			bool messageIsVisible = !PrivateConfig.DebugAudioModeEnabled || isDebugMood;
            if (messageIsVisible)
            {
                var list = debugLevel == DebugLevel.MoodsShock ? debugMessageListMoods : debugMessageList;
                list.Add(message);
                // Each call adds one message, so removing index 0 once keeps the list at 12
                // entries and drops the oldest.
                if (list.Count > DEBUG_MESSAGES_MAX_COUNT)
                {
                    list.RemoveAt(0);
                }
            }
		}
    }
}
