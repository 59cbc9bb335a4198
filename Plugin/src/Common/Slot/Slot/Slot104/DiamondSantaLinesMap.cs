/*
 * Maps reel cells and drawn win lines to screen positions for the reel grid described by
 * IReelsConfig. Positions are computed relative to the grid's top left and then shifted by
 * SlotPosition. Cell centers add half a symbol size, and y values read from lines are snapped to
 * the center of the row they fall in. A line's start and end lie on the outer left and right edges
 * of the grid, and a direction flag swaps them.
 */
using Evtero;
using Evtero.Graphics;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaLinesMap
    {
        private readonly IReelsConfig _config;
        /// <summary>
        /// Left edge of each reel relative to the grid: SymbolSize.X times the reel index.
        /// </summary>
        private readonly float[] _x;
        private readonly Vector2D _offset;

        public DiamondSantaLinesMap(IReelsConfig config)
        {
            _config = config;
            // Center of the top-left cell; with SlotPosition (10, 20) and SymbolSize (100, 80), it
            // is (60, 60).
            _offset = config.SlotPosition + Vector2D.Divide( config.SymbolSize, 2 );
            _x = new float[config.ReelCount];

            for( int i = 0; i < _x.Length; i++ )
            {
                _x[i] = config.SymbolSize.X * i;
            }
        }

        public Vector2D GetPosition(ColoringLine line)
        {
            return line.Line.Vertices[0].Position + _offset;
        }

        public Vector2D GetPosition(IconIndex icon)
        {
            return new Vector2D( icon.Reel * _config.SymbolSize.X, icon.Line * _config.SymbolSize.Y ) + _offset;
        }

        public Vector2D GetStartPosition(Polyline line, bool direction = true)
        {
            return direction
                       ? GetStart( line )
                       : GetEnd( line );
        }

        public Vector2D GetEndPosition(Polyline line, bool direction = true)
        {
            return direction
                       ? GetEnd(line)
                       : GetStart(line);
        }

        private Vector2D GetStart(Polyline line)
        {
            float x = _x[0];
            // The vertex y is treated as relative to the grid and snapped to its row center: with
            // a symbol height of 80, y = 130 gives row 1 and then 120. The cast truncates toward
            // zero.
            float y = ( int )( line.Vertices[0].Position.Y / _config.SymbolSize.Y ) * _config.SymbolSize.Y + _config.SymbolSize.Y / 2;

            return new Vector2D( x, y ) + _config.SlotPosition;
        }

        private Vector2D GetEnd(Polyline line)
        {
            // x is the right edge of the last reel.
            float x = _x[_x.Length - 1] + _config.SymbolSize.X;
            float y = (int)(line.Vertices[line.Vertices.Length - 1].Position.Y / _config.SymbolSize.Y) * _config.SymbolSize.Y + _config.SymbolSize.Y / 2;

            return new Vector2D( x, y ) + _config.SlotPosition;
        }

        public Vector2D GetPosition(int reel, Polyline line)
        {
            var vertices = line.Vertices;
            // Every fourth vertex is read as a corner of the line, and the final vertex closes it;
            // 9 vertices give corners 0, 4 and 8.
            var vertexCount = vertices.Length / 4 + 1;
            
            float x = _x[reel] + _config.SymbolSize.X / 2;
            float y = _config.SymbolSize.Y / 2;

            // The first segment that reaches past the reel's center x and has a positive width
            // sets y by linear interpolation, snapped to its row center. If no segment qualifies,
            // y stays at the center of the top row.
            for( int i = 1; i < vertexCount; i++ )
            {
                Vector2D prevPos = vertices[(i - 1) * 4].Position;
                Vector2D nextPos = ( i < vertexCount - 1 ) ? vertices[i * 4].Position : vertices[vertices.Length - 1].Position;

                if (nextPos.X > x)
                {
                    float dx = nextPos.X - prevPos.X;
                    float dy = nextPos.Y - prevPos.Y;

                    if( dx > 0 )
                    {
                        y = ( dy / dx ) * ( x - prevPos.X ) + prevPos.Y;
                        y = ( int )( y / _config.SymbolSize.Y ) * _config.SymbolSize.Y + _config.SymbolSize.Y / 2;
                        break;
                    }
                }
            }

            return new Vector2D( x, y ) + _config.SlotPosition;
        }

    }
}
