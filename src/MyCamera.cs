using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarPlatformer
{
    /// <summary>
    /// A simple 2D camera implementation.
    /// </summary>
    public class MyCamera
    {
        #region Private Vars
        private float rotation = 0.0f; // The camera's rotation around its origin.
        private Matrix transform; // The resulting transformation for this camera. Will be modified every frame.
        private const float MIN_ZOOM = 250.0f;
        private const float MAX_ZOOM = 600.0f;
        private const float NORMAL_ZOOM = 500.0f;
        private Vector2 targetPosition = Vector2.Zero; // Target position for the camera to get to
        public Vector2 finalPosition = Vector2.Zero;
        public float targetZoom = NORMAL_ZOOM; // Binding property for the zoom level the camera should be
        public float finalZoom = NORMAL_ZOOM;
        private Vector2 overridePosition = Vector2.Zero;
        private float overrideZoom = 1f; //The zoom to use when the camera is overridden - won't override unless another override method is called
        private float overrideROC = 0.05f; //The val to change the override lerp value by each frame to reach or drop off the override
        private float overrideLerp; //The lerp between target and override, between 0 and 1, used to manage the change back and forth from override
        private bool overridden; //Bool used to indicate if override is requested
        private const int VIEW_AREA_PADDING_HOR = 128;
        private const int VIEW_AREA_PADDING_VER = 128;
        private float shakeIntensity; //Remaining shake amount
        private Vector2 shakeDirection; //The direction (angle) of the shake
        private Vector2 shakeOffset; //The actual current shake offset to apply just before the camera values are set
        private float shakeDegredation = 0.95f; //How fast to drop off the shake
        float backBufferWidth = 200f; //use to keep camera in the middle of the screen
        float backBufferHeight = 200f; //use to keep camera in the middle of the screen
        private Random randomNumber = new Random(); //use to get random shake direction

        private Game1 game;
        #endregion

        #region Pubic Vars
        public Vector3 Position = Vector3.Zero;
        public Matrix ViewMatrix = Matrix.Identity;
        public Matrix ProjectionMatrix = Matrix.Identity;
        #endregion

        /// <summary>
        /// Camera constructor
        /// </summary>
        /// <param name="FOV">Field of view angle in degrees</param>
        /// <param name="screenWidth">Screen width in pixels</param>
        /// <param name="screenHeight">Screen height in pixels</param>
        /// <param name="nearPlane">Camera near plane</param>
        /// <param name="farPlane">Camera far plane</param>
        public MyCamera(float FOV, float screenWidth, float screenHeight, float nearPlane, float farPlane, Game1 game)
        {
            // The comparison with float.Epsilon rejects zero and negative sizes, and the message
            // says so.
            if (screenHeight < float.Epsilon)
                throw new Exception("screenHeight cannot be zero or a negative value");
            if (screenWidth < float.Epsilon)
                throw new Exception("screenWidth cannot be zero or a negative value");
            if (nearPlane < 0.1f)
                throw new Exception("nearPlane must be greater than 0.1");

            // The aspect ratio is width over height, which is why a zero height is rejected first.
            // For example, 1280 by 720 gives about 1.78.
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FOV),
                                                                        screenWidth / screenHeight,
                                                                        nearPlane,
                                                                        farPlane);
            backBufferWidth = screenWidth;
            backBufferHeight = screenHeight;
            
            this.game = game;
        }

        /// <summary>
        /// Target Zoom property - ensures the zoom doesn't go too far in or far out
        /// </summary>
        public float Zoom
        {
            get { return targetZoom; }
            set
            {
                targetZoom = value;
                // Any value set through Zoom ends up clamped to 250..600. Writing the public
                // targetZoom field directly skips this clamp.
                if (targetZoom < MIN_ZOOM)
                    targetZoom = MIN_ZOOM;
                if (targetZoom > MAX_ZOOM)
                    targetZoom = MAX_ZOOM;
            }
        }

        /// <summary>
        /// Camera rotation property
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        /// <summary>
        /// Target Position property
        /// </summary>
        public Vector2 TargetPosition
        {
            get { return targetPosition; }
            set { targetPosition = value; }
        }

        public Vector2 FinalPosition
        {
            get { return finalPosition; }
        }

        /// <summary>
        /// The view area of the camera so we can only render things that are on the screen and not do things like update all enemies in the level every frame, only the ones on-screen.
        /// </summary>
        private Rectangle viewArea = new Rectangle();
        public Rectangle ViewArea
        {
            get { return viewArea; }
        }

        public int HorizontalPadding
        {
            get { return VIEW_AREA_PADDING_HOR; }
        }

        public int VerticalPadding
        {
            get { return VIEW_AREA_PADDING_VER; }
        }

        /// <summary>
        /// Get the transformation matrix that may be used by the spritebatch properties.
        /// </summary>
        /// <returns>Transformation matrix</returns>
        public Matrix getTransformation()
        {
            // Order matters: translate the world so finalPosition sits at the origin, then scale
            // and rotate about that point, then move it to the screen centre and add the shake
            // last so it is never scaled. Positions and shake are cut to whole pixels first, which
            // keeps sprites from shimmering between pixels.
            transform =
                Matrix.CreateTranslation(new Vector3(-(int)finalPosition.X, -(int)finalPosition.Y, 0)) *
                           Matrix.CreateScale(new Vector3(NORMAL_ZOOM / finalZoom, NORMAL_ZOOM / finalZoom, 0)) *
                           Matrix.CreateRotationZ(Rotation) *
                           Matrix.CreateTranslation(new Vector3(backBufferWidth / 2, backBufferHeight / 2, 0)) *
                            Matrix.CreateTranslation(new Vector3((int)shakeOffset.X, (int)shakeOffset.Y, 0));
            return transform;
        }

        /// <summary>
        /// Completely reset the camera's position. Ignores camera speed bounds so this isn't really a good thing to keep calling really just once when first creating the camera.
        /// </summary>
        /// <param name="snapPosition"></param>
        public void Snap(Vector2 snapPosition)
        {
            // Setting both the target and the final position skips the 9.5% easing, so the next
            // update does not pan across.
            targetPosition = snapPosition;
            finalPosition = snapPosition;
        }

        /// <summary>
        /// Apply a shaking effect to the camera. Position, not zoom, for now. Could add shaking zoom later.
        /// </summary>
        /// <param name="shakeDirection">The direction of the shake in vector2 space. This default to a random direction if Vector2.Zero is passed in.</param>
        /// <param name="shakeIntensity">The speed of the shake. Starts at the intensity and decreases every frame by 5%. Set 0.95f to something else to change how fast this happens.</param>
        public void Shake(Vector2 shakeDirection, float shakeIntensity)
        {
            Shake(shakeDirection, shakeIntensity, 0.95f);
        }

        /// <summary>
        /// Apply a shaking effect to the camera. Position, not zoom, for now. Could add shaking zoom later.
        /// </summary>
        /// <param name="shakeDirection">The direction of the shake in vector2 space. This default to a random direction if Vector2.Zero is passed in.</param>
        /// <param name="shakeIntensity">The speed of the shake. Starts at the intensity and decreases every frame by 5%. Set 0.95f to something else to change how fast this happens.</param>
        /// <param name="shakeDegredation">The percentage at which to decrease the shake by per frame, just to finetune the effect. Must be between 0 and 1, or else it defaults to 0.95.</param>
        public void Shake(Vector2 shakeDirection, float shakeIntensity, float shakeDegredation)
        {
            this.shakeDirection = shakeDirection;
            this.shakeIntensity = shakeIntensity;
            // A factor outside 0 to just under 1 would never die away or would behave strangely,
            // so it falls back to 0.95.
            if (shakeDegredation < 0 || shakeDegredation >= 1)
                shakeDegredation = 0.95f;
            this.shakeDegredation = shakeDegredation;
        }

        /// <summary>
        /// Override the camera position and set if the camera is overridden (focused to a fixed point)
        /// </summary>
        /// <param name="overridePosition"></param>
        /// <param name="overrideZoom"></param>
        public void Override(Vector2? overridePosition, float? overrideZoom)
        {
            Override(overridePosition, overrideZoom, 0.05f);
        }

        public void Override(Vector2? overridePosition, float? overrideZoom, float overrideROC)
        {
            // A rate of 0.05 takes 20 updates to go from the target to the override, and another
            // 20 to return.
            this.overrideROC = overrideROC;
            if (!overridePosition.HasValue)
                this.overridePosition = targetPosition;
            else
                this.overridePosition = overridePosition.Value;
            //Make sure the override zoom doesn't go out of bounds
            if (!overrideZoom.HasValue)
                this.overrideZoom = targetZoom;
            else
            {
                // The clamp runs on the nullable value, so here it can only ever see a value that
                // is present.
                if (overrideZoom < MIN_ZOOM)
                    overrideZoom = MIN_ZOOM;
                if (overrideZoom > MAX_ZOOM)
                    overrideZoom = MAX_ZOOM;
                this.overrideZoom = overrideZoom.Value;
            }
            // This flag lasts for one update only, because customUpdate clears it at the end.
            // Override must therefore be called every frame to hold the camera at the override
            // point.
            overridden = true; //Indicate that override was called
            //If the camera hasn't started transitioning to the override yet, release from target lock
            if (overrideLerp <= 0)
                targetPosition = finalPosition;
        }

        /// <summary>
        /// Special update method that locks onto a target like a player or something
        /// </summary>
        /// <param name="targetPosition">The position of the target to lock onto. This target won't be updated by anything used in this class. Make sure to set the position every frame to the target, like in the Update() method in Game1.</param>
        public void customUpdate(Vector2 targetPosition)
        {
            //Just set the target position to whatever we got if we're not overriding
            if (overridden != true)
            {
                // While overridden, the new target is ignored, so the target stays frozen where
                // Override left it.
                this.targetPosition = targetPosition;
            }
            customUpdate();
        }

        /// <summary>
        /// Special update method that just puts the camera whereever it should be
        /// </summary>
        public void customUpdate()
        {
            //if overridden, the view matrix is based on the interpolation between the target and override positions
            //will lerp between target and override based on overridelerp, which depends if the camera is overriding or not and how long that has been the case
            if (overridden == true)
            {
                //Update the camera to use the interpolation
                this.finalPosition = Vector2.Lerp(this.targetPosition, overridePosition, overrideLerp);
                // While the blend is below 1, this frame uses the weight from before the step. The
                // step is only applied afterwards.
                this.finalZoom = MathHelper.Lerp(this.targetZoom, overrideZoom, overrideLerp); //This will be used by the shaker to intensify/decrease the shake based on the zoom of the camera
                //Keep the lerping until it reaches 100% if it's not already
                if (overrideLerp < 1f)
                {
                    overrideLerp += overrideROC;
                    if (overrideLerp >= 1f)
                        overrideLerp = 1f;
                }
            }
            //If the camera is no longer overridden and still has some lerping to do to get back to force 0 (the target position)...do the lerping
            else if (overrideLerp > 0f)
            {
                //Update the camera to use the interpolation
                this.finalPosition = Vector2.Lerp(this.targetPosition, overridePosition, overrideLerp);
                this.finalZoom = MathHelper.Lerp(this.targetZoom, overrideZoom, overrideLerp);
                //Drop off the lerping until it reaches 0 if it's not already
                if (overrideLerp > 0f)
                {
                    // As the blend falls back towards 0, the camera moves back to the frozen
                    // target rather than easing in again. Once it reaches 0, the normal follow
                    // branch takes over on the next update.
                    overrideLerp -= overrideROC;
                    if (overrideLerp <= 0f)
                        overrideLerp = 0f;
                }
            }
            else
            {
                //First set the final position to the target position
                this.finalPosition.X = Vector2.Lerp(this.finalPosition, this.targetPosition, 0.095f).X;
                this.finalPosition.Y = Vector2.Lerp(this.finalPosition, this.targetPosition, 0.095f).Y;
                this.finalZoom = targetZoom;
            }

            //Add the shake offset so we have it for the view matrix
            if (Math.Abs(shakeIntensity) > 0f)
            {
                // The direction is rebuilt from shakeDirection on every update. A zero direction
                // gives a new random jitter each frame, with each component in -0.5..0.5 and not
                // normalised.
                shakeOffset = shakeDirection;
                if (shakeOffset != Vector2.Zero)
                    shakeOffset.Normalize();
                else
                {
                    shakeOffset.X += (float)(randomNumber.NextDouble() - 0.5);
                    shakeOffset.Y += (float)(randomNumber.NextDouble() - 0.5);
                }
                // The shake grows with the zoom. For example, an intensity of 10 at a zoom of 600
                // gives an offset of 12.
                shakeOffset *= shakeIntensity * (finalZoom / NORMAL_ZOOM); //Calculate a random shake by using a random direction * the shakeIntensity. The more the zoom, the more the intensity to make sure it's all even.
                //Decrease the shake intensity a little
                shakeIntensity *= -shakeDegredation;
                //If it's small enough, just cut it off
                if (Math.Abs(shakeIntensity) <= 0.01f)
                    shakeIntensity = 0f;
            }

            //Prepare for the next update
            overridden = false;

            //ok gotta get the zoom level so we know what the position limit is now
            float zoomLevel = finalZoom / NORMAL_ZOOM;

            //Keep the camera inside the level
            if (finalPosition.Y > -250f * zoomLevel)
                finalPosition.Y = -250f * zoomLevel;
            if (finalPosition.X < 405f * zoomLevel)
                finalPosition.X = 405f * zoomLevel;
            // The level is 32 units per cell, with dimension 0 as rows and dimension 1 as columns.
            // The bottom and right limits are checked after the top and left ones, so a level
            // smaller than the view is pinned to its bottom and right edges.
            if (finalPosition.Y < -game.levelArray.GetLength(0) * 32 + 210f * zoomLevel)
                finalPosition.Y = -game.levelArray.GetLength(0) * 32 + 210f * zoomLevel;
            if (finalPosition.X > game.levelArray.GetLength(1) * 32 - 398f * zoomLevel)
                finalPosition.X = game.levelArray.GetLength(1) * 32 - 398f * zoomLevel;

            //Set the 3D position to what it should be
            Position = new Vector3(finalPosition.X + shakeOffset.X, finalPosition.Y + 20 + shakeOffset.Y, finalZoom);

            //Create the new 3D view matrix from the position
            //Use the first position as the target - this can get jumpy.
            ViewMatrix = Matrix.CreateLookAt(Position, new Vector3(Position.X, Position.Y, 0), Vector3.Up);

            //The world seen at the plane Z = 0, finalZoom away, is half the distance over the projection's scale either side of the camera
            float halfWidth = finalZoom / ProjectionMatrix.M11;
            float halfHeight = finalZoom / ProjectionMatrix.M22;
            viewArea = new Rectangle((int)(Position.X - halfWidth) - VIEW_AREA_PADDING_HOR, (int)(Position.Y - halfHeight) - VIEW_AREA_PADDING_VER,
                (int)(halfWidth * 2) + VIEW_AREA_PADDING_HOR * 2, (int)(halfHeight * 2) + VIEW_AREA_PADDING_VER * 2);
        }
    }
}
