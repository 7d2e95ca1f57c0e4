/*
 * Plays a sprite-sheet animation once at a fixed position. The constructor loads the sheet by
 * putting "Effect" in front of the given name and treats it as a strip of equal-width frames laid
 * out left to right. It starts the source rectangle on the first frame. Each UpdateEffect call
 * advances a tick counter and moves the source rectangle along the strip. Once the last frame has
 * had its interval, it sets effectFinished and stops changing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BlackHole
{
    public class Effect
    {
        bool _effectFinished;

        int changeFrameInterval;
        int lastFrameChange;
        int currentFrame;
        int maxFrames;

        int _frameWidth;

        Game1 game;

        Vector2 _location;
        Vector2 _textureOrigin;
        Vector2 _physicalOrigin;

        Texture2D _texture;
        Rectangle _sourceRectangle;

        public bool effectFinished
        {
            get { return _effectFinished; }
            set { _effectFinished = value; }
        }

        public int frameWidth
        {
            get { return _frameWidth; }
            set { _frameWidth = value; }
        }

        public Vector2 location
        {
            get { return _location; }
            set { _location = value; }
        }

        public Vector2 textureOrigin
        {
            get { return _textureOrigin; }
            set { _textureOrigin = value; }
        }

        public Vector2 physicalOrigin
        {
            get { return _physicalOrigin; }
            set { _physicalOrigin = value; }
        }

        public Texture2D texture
        {
            get { return _texture; }
            set { _texture = value; }
        }

        public Rectangle sourceRectangle
        {
            get { return _sourceRectangle; }
            set { _sourceRectangle = value; }
        }

        public Effect(int ChangeFrameInterval, int FrameWidth, Vector2 Location, string TextureName, Game1 Game)
        {
            changeFrameInterval = ChangeFrameInterval;
            lastFrameChange = 0;
            currentFrame = 0;

            frameWidth = FrameWidth;
            location = Location;

            game = Game;

            texture = game.Content.Load<Texture2D>("Effect" + TextureName);
            sourceRectangle = new Rectangle(0, 0, frameWidth, texture.Height);
            textureOrigin = new Vector2(frameWidth / 2, texture.Height / 2);
            physicalOrigin = new Vector2(frameWidth / 2 + location.X, texture.Height / 2 + location.Y);

            // Integer division: a 23-pixel-wide sheet with 5-pixel frames gives 4 frames, and the
            // 3 leftover pixels are never shown.
            maxFrames = texture.Width / frameWidth;
        }

        public void UpdateEffect()
        {
            // The effect finishes when the sheet's last frame has had its interval, so no frame
            // past the sheet end is shown.
            if (currentFrame >= maxFrames - 1 && lastFrameChange == changeFrameInterval)
            {
                effectFinished = true;
                return;
            }

            // With an interval of 5, frame 0 changes on the 6th call and each later frame 5 calls
            // after that. The counter is reset to 0 here and then at once incremented below.
            if (lastFrameChange == changeFrameInterval)
            {
                currentFrame++;
                lastFrameChange = 0;

                sourceRectangle = new Rectangle(currentFrame * frameWidth, 0, frameWidth, texture.Height);
            }

            lastFrameChange++;
        }
    }
}
