// Stand-in for the Windows Phone 8 SDK's Microsoft.Devices.Sensors accelerometer: Accelerometer,
// SensorBase, AccelerometerReading, ISensorReading and SensorReadingEventArgs. Readings
// come from the shell or a test through Accelerometer.PublishReading, and reach every started
// accelerometer on a worker thread, as the phone's sensor did.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace Microsoft.Devices.Sensors
{
    public interface ISensorReading
    {
    }


    public class SensorReadingEventArgs<T> : EventArgs where T : ISensorReading
    {
        public T SensorReading { get; set; }
    }

    public abstract class SensorBase<TSensorReading> : IDisposable where TSensorReading : ISensorReading
    {
        public TimeSpan TimeBetweenUpdates { get; set; } = TimeSpan.FromMilliseconds(20);

        public event EventHandler<SensorReadingEventArgs<TSensorReading>> CurrentValueChanged;

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        public void Dispose()
        {
            Stop();
        }

        internal void OnReading(TSensorReading reading)
        {
            var handler = CurrentValueChanged;
            if (handler != null)
            {
                handler(this, new SensorReadingEventArgs<TSensorReading> { SensorReading = reading });
            }
        }
    }

    public struct AccelerometerReading : ISensorReading
    {
        public AccelerometerReading(Vector3 acceleration)
            : this()
        {
            Acceleration = acceleration;
        }

        public Vector3 Acceleration { get; private set; }
    }

    public sealed class Accelerometer : SensorBase<AccelerometerReading>
    {
        private static readonly List<Accelerometer> Started = new List<Accelerometer>();

        public override void Start()
        {
            lock (Started)
            {
                if (!Started.Contains(this))
                {
                    Started.Add(this);
                }
            }
        }

        public override void Stop()
        {
            lock (Started)
            {
                Started.Remove(this);
            }
        }

        /// <summary>
        /// Hands a reading (in g) to every started accelerometer on a worker thread; the task ends
        /// when their handlers have run.
        /// </summary>
        public static Task PublishReading(float x, float y, float z)
        {
            List<Accelerometer> started;
            lock (Started)
            {
                started = Started.ToList();
            }
            var reading = new AccelerometerReading(new Vector3(x, y, z));
            return Task.Run(() =>
            {
                foreach (var accelerometer in started)
                {
                    accelerometer.OnReading(reading);
                }
            });
        }
    }
}
