using System.Collections.Generic;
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
	//this class defines the black hole platform
	//it contains the turret which fires at enemy ships
	public class BlackHolePlatform
	{

		#region Fields
		private Game1				game;
		private float				_rotation;
		private Vector2				_textureOrigin;
		private Vector2				_physicalOrigin;
		private Texture2D			_texture;
		private Rectangle			_sourceRectangle;
		private Rectangle			_rectangle;
		private Circle				_circle;
		private List<Turret>		_turrets;
		private Ship				_targetShip;
		#endregion
		
		#region Properties
		public float rotation
		{
			get {return this._rotation;}
			set {this._rotation = value;}
		}

		public Vector2 textureOrigin
		{
			get {return this._textureOrigin;}
			set {this._textureOrigin = value;}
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
		public Rectangle rectangle
		{
			get {return this._rectangle;}
			set {this._rectangle = value;}
		}
		public Circle circle
		{
			get {return this._circle;}
			set {this._circle = value;}
		}
		public List<Turret> turrets
		{
			get {return this._turrets;}
			set {this._turrets = value;}
		}

		public Ship targetShip
		{
			get {return this._targetShip;}
			set {this._targetShip = value;}
		}
		#endregion
		
		#region Constructor
		//set initial data and load available textures
		public BlackHolePlatform(Game1 Game)
		{
			//set reference to game object
			game = Game;
			
			//Load Texture
			texture = game.Content.Load<Texture2D>("BlackHolePlatformTexture");
			// The platform shares the black hole's centre at (400, 400), so ship distance to the
			// platform measures distance to the black hole.
			rectangle = new Rectangle(400, 400, 50, 50);
			sourceRectangle = new Rectangle(0, 0, 50, 50);
			 
			//Set reference to origin on texture (will be middle of sprite)
			textureOrigin = new Vector2(25, 25);
				
			//each ship has invisable point that separates scene graph from physical structure
			//mark this as physicalOrigin
			physicalOrigin = new Vector2(400, 400);
				
			//attach circle to ship object
			//for collisions
			circle = new Circle(25, physicalOrigin);
			
			//initiate list of turrets
			turrets = new List<Turret>();
			
			//create turret
			//to be attached to platform
			turrets.Add(new Turret(physicalOrigin, game, this));
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Called once per frame; the target is chosen before the turrets update so they aim at the
		/// current target.
		/// </summary>
		public void UpdatePlatform()
		{
			//update platform rotation
			rotation += .005f;
			
			//select target
			SelectTarget();

			foreach (Turret t in turrets)
			{
				t.UpdateTurret();
					
				//if currently targeting an enemy, fire at it
				if (targetShip != null && !targetShip.isDead)
					t.Fire();
			}
		}
			
		/// <summary>
		/// Keeps the current target until it dies, then takes the first enemy in the list; with no
		/// enemies the dead or null target is left in place.
		/// </summary>
		private void SelectTarget()
		{
			//if currently targeting enemy already, keep doing so
			if (targetShip == null || targetShip.isDead)
			{
				if(game.data.enemyShips.Count > 0)
					targetShip = game.data.enemyShips[0];
			}
		}
		#endregion
	}
}
