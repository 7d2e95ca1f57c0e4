/*
 * Describes the fixed hazard at the screen centre. It loads its sprite, sets a 100-pixel frame
 * with its pivot at the middle and places itself at (400, 400). It also gives itself a collision
 * circle and a pull strength, which Ship reads when moving and when checking collisions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BlackHole;

namespace BlackHole
{
	//this class defines the main black hole in the center of the game
	public class BlackHole
	{
		
		#region Fields
		
		private Game1 game;
		private float _rotation;
		private float _gravitationalPull;
		private Vector2 _origin;
		private Vector2 _physicalOrigin;
		private Texture2D _texture;
		private Rectangle _sourceRectangle;
		private Circle _circle;
		
		#endregion
		
		#region Properties
		
		public float rotation
		{
			get {return this._rotation;}
			set {this._rotation = value;}
		}
		
		public float gravitationalPull
		{
			get {return this._gravitationalPull;}
			set {this._gravitationalPull = value;}
		}
		public Vector2 origin
		{
			get {return this._origin;}
			set {this._origin = value;}
		}
		
		public Vector2 physicalOrigin
		{
			get {return this._physicalOrigin;}
			set {this._physicalOrigin = value;}
		}
		
		public Texture2D texture
		{
			get {return this._texture;}
			set {this._texture = value;}
		}
		
		public Rectangle sourceRectangle
		{
			get {return this._sourceRectangle;}
			set {this._sourceRectangle = value;}
		}
		
		public Circle circle
		{
			get {return this._circle;}
			set {this._circle = value;}
		}
		
		#endregion
		
		#region Constructor
		public BlackHole(Game1 Game)
		{
			game = Game;
			texture = game.Content.Load<Texture2D>("BlackHoleTexture");
			sourceRectangle = new Rectangle(0, 0, 100, 100);
			origin = new Vector2(50, 50);
			physicalOrigin = new Vector2(400, 400);
			// Radius 50 is half the 100-pixel frame, so the hit area matches the drawn sprite;
			// Ship.UpdateShip explodes any ship whose circle touches this one.
			circle = new Circle(50, physicalOrigin);
			// Ship.MoveShip passes this object, and so this strength, into
			// Utility.FindActualGravitationalPull.
			gravitationalPull = 8;
		}
		
		#endregion
	}
}
