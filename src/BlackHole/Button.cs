/*
 * Represents a clickable menu button. The constructor loads its normal, pressed and hovered
 * textures by a naming rule built from the button name, sizes its screen and source rectangles
 * from the normal texture and starts it as "rested". Click then turns the button name into a game
 * state change through game.data.ChangeGameState.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BlackHole;

namespace BlackHole
{
	//this class defines a button contained within the scene graph
	//this class serves as a basic interface to perthier buttons
	public class Button
	{

		#region Fields
		private Game1					game;
		private string 					_buttonState;
		/// <summary>
		/// Holds the state string given to the constructor; Click does not read it and goes by
		/// buttonName instead.
		/// </summary>
		private string					_gameStateAvailable;
		private string 					_buttonName;
		private Texture2D 				_texture;
		private Texture2D				_texturePressed;
		private Texture2D				_textureHovered;
		private Rectangle 				_sourceRectangle;
		private Rectangle				_rectangle;
		#endregion
		
		#region Properties

		public string buttonState
		{
			get {return this._buttonState;}
			set {this._buttonState = value;}
		}
		public string gameStateAvailable
		{
			get {return this._gameStateAvailable;}
			set {this._gameStateAvailable = value;}
		}
		public string buttonName
		{
			get {return this._buttonName;}
			set {this._buttonName = value;}
		}
		public Texture2D texture
		{
			get {return this._texture;}
			set {this._texture = value;}
		}
		public Texture2D texturePressed
		{
			get {return this._texturePressed;}
			set {this._texturePressed = value;}
		}
		public Texture2D textureHovered
		{
			get {return this._textureHovered;}
			set {this._textureHovered = value;}
		}
		public Rectangle sourceRectangle
		{
			get {return this._sourceRectangle;}
			set {this._sourceRectangle = value;}
		}
		/// <summary>
		/// Sized from the normal texture only, so the pressed and hovered textures get no bounds of
		/// their own.
		/// </summary>
		public Rectangle rectangle
		{
			get {return this._rectangle;}
			set {this._rectangle = value;}
		}
		#endregion
		
		#region Constructor
		/// <summary>
		/// ButtonName picks the assets: "Play" needs "ButtonPlay", "ButtonPlayPressed" and
		/// "ButtonPlayHovered" in content, and Load throws if any is absent. Location is cast to
		/// int, dropping fractions.
		/// </summary>
		public Button(string ButtonName, Vector2 Location, string GameStateAvailable, Game1 Game)
		{
			game = Game;

			buttonName = ButtonName;
			
			//set reference to texture
			texture = game.Content.Load<Texture2D>("Button" + ButtonName);
			texturePressed = game.Content.Load<Texture2D>("Button" + ButtonName + "Pressed");
			textureHovered = game.Content.Load<Texture2D>("Button" + ButtonName + "Hovered");
			
			//Set reference to button placement on screen
			rectangle = new Rectangle((int)Location.X, (int)Location.Y, texture.Width, texture.Height);
						
			//Set reference to source rectanlge on spritesheet
			sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
			
			//Set reference to available game state from button
			gameStateAvailable = GameStateAvailable;
			
			//Set reference to starting button state
			buttonState = "rested";
		}
		#endregion

		#region Methods
		/// <summary>
		/// Names are matched exactly: "Play" goes to "Playing", "Credits" to "ViewingCredits" and
		/// "Menu" to "Menu". Any other name, or different casing, does nothing.
		/// </summary>
		public void Click()
		{
			switch (buttonName)
				{
			case "Play":
				game.data.ChangeGameState("Playing");
				break;
				case "Credits":
					game.data.ChangeGameState("ViewingCredits");
					break;
				case "Menu":
					game.data.ChangeGameState("Menu");
					break;
				}
		}
		#endregion
	}
}
