/*
 * Places fixed-size blocks on screen so they avoid one another and the screen edges, by trying
 * points on widening rings around an origin. FindAvailablePosition asks nextPoint for the next
 * ring point, builds the block's rectangle around it with GetBoundingRectangle, and tests it
 * against intersectsWithWall and the rectangles in the shared BoundingRectangleDictionary,
 * recursing on any hit. A winning rectangle is stored under the caller's id so later placements
 * steer around it. When the radius stops being usable, HandleWallOnly puts the block beside the
 * origin instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using SelbeVio.Dashboard.Visualization.ViewModels;

namespace SelbeVio.Dashboard.Visualization.Helpers
{
    /// <summary>
    /// Class that provides support for colliisons between objects.
    /// Actually uses rects now.
    /// </summary>
    public static class CollisionHandler
    {
        /// <summary>
        /// Angular steps per ring; nextPoint divides a full turn by it, so each step is 45 degrees.
        /// </summary>
        static double NumPositions = 8;
        static int RadiusMultiplier = 2;
        public static int InitialAngleIndex = 0;

        //key = object id
        //rect = rect
        public static Dictionary<int, Rectangle> BoundingRectangleDictionary;

        /// <summary>
        /// Prefills ids 0 to MAX_SHAPES - 1 with a default Rectangle, which equals Rectangle.Empty,
        /// so FindAvailablePosition ignores those ids until a placement overwrites them.
        /// </summary>
        static CollisionHandler()
        {
            BoundingRectangleDictionary = new Dictionary<int, Rectangle>();
            for (int i = 0; i < VisualizationViewModel.MAX_SHAPES; i++)
                BoundingRectangleDictionary.Add(i, new Rectangle());
        }

        public static BindablePoint FindAvailablePosition(BindablePoint origin, double radius, int angleIndex, int width, int height, int id)
        {
            // nextPoint also advances radius and angleIndex by reference, so a recursive retry
            // starts from the following position.
            BindablePoint candidate = nextPoint(origin, ref radius, ref angleIndex);

            Rectangle candidateBoundingRect = GetBoundingRectangle(width, height, candidate); //Rectangle representing the candidate text box

            foreach (KeyValuePair<int, Rectangle> rectangle in BoundingRectangleDictionary)
            {
                if (intersectsWithWall(candidateBoundingRect, width, height) || (rectangle.Value != Rectangle.Empty && (candidateBoundingRect.IntersectsWith(rectangle.Value))))
                {
                    // This radius is the one already advanced by nextPoint: zero or below never
                    // grows under doubling, and beyond ScreenWidth + ScreenHeight a ring point is
                    // off screen for any origin on screen, so the search stops.
                    if (radius <= 0 || radius > VisualizationViewModel.ScreenWidth + VisualizationViewModel.ScreenHeight)
                    {
                        // No free ring left on screen: place the block beside origin, flipped inward at the walls.
                        BindablePoint fallback = new BindablePoint(origin.X, origin.Y);
                        // Offset 0 puts the top-left at origin, moved left or up by the block's
                        // own size where it would pass the right or bottom edge.
                        HandleWallOnly(origin, fallback, 0, width, height);
                        BoundingRectangleDictionary[id] = new Rectangle((int)fallback.X, (int)fallback.Y, width, height);
                        return fallback;
                    }
                    return FindAvailablePosition(origin, radius, angleIndex, width, height, id);
                }
            }
            // The stored rectangle uses the centre truncated to whole pixels; the returned point
            // is shifted below from centre to top-left, with integer division, so a width of 31
            // moves X back by 15.
            BoundingRectangleDictionary[id] = candidateBoundingRect;
            candidate.X -= (width / 2);
            candidate.Y -= (height / 2);

            return candidate;
        }

        /// <summary>
        /// Gets the bounding rectangle of a candidate position
        /// </summary>
        /// <param name="width">Width of the string</param>
        /// <param name="height">Height of the string</param>
        /// <param name="centre">The position part of a candidate position</param>
        public static Rectangle GetBoundingRectangle(int width, int height, BindablePoint centre)
        {
            // Example: centre (100.7, 50), width 31, height 20 gives x = 100 - 15 = 85 and y = 50
            // - 10 = 40.
            int x = (int)centre.X - (width / 2);
            int y = (int)centre.Y - (height / 2);
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Checks whether a rectangle intersects with the wall
        /// </summary>
        public static bool intersectsWithWall(Rectangle rectangle, int width, int height)
        {
            // Right is Left + Width, so a rectangle ending exactly on ScreenWidth or ScreenHeight
            // still counts as inside.
            if (rectangle.Left < 0 || rectangle.Right > VisualizationViewModel.ScreenWidth)
                return true;
            if (rectangle.Top < 0 || rectangle.Bottom > VisualizationViewModel.ScreenHeight)
                return true;
            return false;
        }

        private static BindablePoint nextPoint(BindablePoint old, ref double radius, ref int index)
        {
            // Example: index 2 gives 2/8 of a turn, pi/2, so the point lies radius pixels along
            // positive Y from old.
            double angle = Convert.ToDouble(index) / Convert.ToDouble(NumPositions) * 2 * Math.PI;
            double x = (radius * Math.Cos(angle)) + old.X;
            double y = (radius * Math.Sin(angle)) + old.Y;

            // The radius doubles only once index reaches 9, so a ring tries indexes 0 to 9, with 8
            // and 9 repeating the angles of 0 and 1; the point returned uses the angle from before
            // this update.
            if ((index - 1) == NumPositions)
            {
                radius = radius * RadiusMultiplier; //Expands circle
                index = 0;
            }
            else
                index++;
            return new BindablePoint(x, y);
        }

        public static void HandleWallOnly(BindablePoint input, BindablePoint output, int Offset, double textBlockWidth, double textBlockHeight)
        {
            // Example: ScreenWidth 800, input.X 780, Offset 0, width 50 gives 830 > 800, so
            // output.X becomes 730 and the block ends at input.X.
            if (input.X + Offset + textBlockWidth > VisualizationViewModel.ScreenWidth)
                output.X = input.X - (textBlockWidth) - Offset;
            else
                output.X = input.X + Offset;

            if (input.Y + Offset + textBlockHeight > VisualizationViewModel.ScreenHeight)
                output.Y = input.Y - Offset - (textBlockHeight);
            else
                output.Y = input.Y + Offset;
        }
    }
}
