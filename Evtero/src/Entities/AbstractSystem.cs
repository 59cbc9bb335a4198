/*
 * Base class for engine systems. It holds the owning Engine, an Active flag that starts true and
 * an UpdateOrder that starts at 0. Register adds the system to the engine's system collection, and
 * Unregister removes it from that collection.
 */
using System;

namespace Evtero.Entities
{   
    public abstract class AbstractSystem : IUpdateable
    {   
        private bool active;
        private int updateOrder;
        private Engine engine;

        public AbstractSystem(Engine engine)
        {
            this.engine = engine;
            active = true;
        }
        
        public Engine Engine
        {
            get
            {
                return engine;
            }
		}
		
		public event Action<IUpdateable> UpdateOrderChanged;
		public event Action<IUpdateable> ActiveChanged;
		
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				// Assigning the value it already has does nothing; ActiveChanged fires only on a
				// real change, and only after the field has been updated.
				if (active != value)
				{
					active = value;
					
					if (ActiveChanged != null)
					{
						ActiveChanged(this);
					}
				}
			}
		}
		
		public int UpdateOrder
		{
			get
			{
				return updateOrder;
			}
			set
			{
				if (updateOrder != value)
				{
					updateOrder = value;
					
					if (UpdateOrderChanged != null)
					{
						UpdateOrderChanged(this);
					}
				}
			}
		}
		
        public abstract void Update(GameTime time);
		
		public void Register()
		{
			engine.SystemCollection.Add(this);
		}

		public void Unregister()
		{
			engine.SystemCollection.Remove(this, ComponentRemoveMode.Deinitialize);
		}
    }
}
