/*
 * Decides from accelerometer samples whether the device keeps moving, and reports the answer to
 * GpsCollectorService through MotionDetectionIsFinished. StartDetectMotion registers the service
 * as the sensor listener, and samples reach OnSensorChanged under a lock. For each axis the
 * absolute change between samples is clipped and summed. Once more than a second has passed, the
 * sums are averaged per sample. A second in which no axis average reaches VolumeOfTheGraph ends
 * detection with false, and a long enough run of moving seconds ends it with true. Both outcomes
 * unregister the listener and clear CheckIsStarted, so the next start takes a fresh baseline.
 */
using System;
using Android.Content;
using Android.Hardware;
using Android.Util;

namespace GpsFenriRia
{
	public class MotionDetector
	{

		GpsCollectorService Service;

		bool MovementInCurrentSecond = false;
		bool needsBaseline = true;
		/// <summary>
		/// Average of the first axis that crossed the threshold in the last evaluated second. It is
		/// reset to 0 whenever a baseline is taken.
		/// </summary>
		public float MaxVolume = 0;

		
		/// <summary>
		/// The check runs before the increment, so the result is true in the 16th consecutive
		/// moving second.
		/// </summary>
		int timeRangeSec = 15;
		/// <summary>
		/// False means the next sample begins a new detection run with a fresh baseline.
		/// </summary>
		public bool CheckIsStarted = false;
		object _syncLock = new object();


		float minFx = 0.0f;
        float minFy = 0.0f;
        float minFz = 0.0f;
        float dX = 0.0f;
        float prevX = 0.0f;
        float dY = 0.0f;
        float prevY = 0.0f;
        float dZ = 0.0f;
        float prevZ = 0.0f;
        int iterCnt = 0;
		int quantityOfCheckedSeconds = 0;
		DateTime lastMeasuredSecond = DateTime.Now;

		float VolumeOfTheGraph = 0.041f; // variation during 1 second (1.0/24 is 24 frames/sec)
		/// <summary>
		/// Caps the change counted per sample, so one jolt cannot make a second count as moving.
		/// With 10 samples, a single jump of 2.0 adds only 0.051, giving an average of 0.0051, well
		/// under 0.041.
		/// </summary>
		float TopVolumeBorder = 0.051f;


		float vX = 0;
		float vY = 0;
		float vZ = 0;

        public MotionDetector(GpsCollectorService service)
		{
			Service = service;
		}

		public void StartDetectMotion()
		{
			// Cleared before registering, so the first sample of this run resets all accumulators.
			CheckIsStarted = false;
			Service._sensorManager.RegisterListener(Service, Service._sensorManager.GetDefaultSensor(SensorType.Accelerometer), SensorDelay.Normal);
		}

		public  void OnSensorChanged(SensorEvent e)
		{
			try
			{
				lock (_syncLock)
				{
					if (!CheckIsStarted)
					{
						CheckIsStarted = true;
						needsBaseline = true;
					}

					
					DetectMotion(e.Values[0], e.Values[1], e.Values[2]);
				}
			}
			catch(Exception ex)
			{
				
			}
		}

		void DetectMotion(float x1,float y1,float z1)
		{
			// The first sample after a restart only sets the baseline values and starts the first
			// second; no delta is computed from stale previous readings.
			if (needsBaseline)
			{

				

				MaxVolume = 0.0f;
                quantityOfCheckedSeconds = 0;
				needsBaseline = false;

                iterCnt = 0;
                dX = 0.0f;
                dY = 0.0f;
                dZ = 0.0f;
				lastMeasuredSecond = DateTime.Now;
				prevX = x1;
				prevY = y1;
				prevZ = z1;
				return;
			}


            // X
            minFx = System.Math.Abs(x1 - prevX);
            if (minFx > TopVolumeBorder)
                minFx = TopVolumeBorder;

            dX += (minFx);
            prevX = x1;

            // Y
            minFy = System.Math.Abs(y1 - prevY);
            if (minFy > TopVolumeBorder)
                minFy = TopVolumeBorder;

            dY += (minFy);
            prevY = y1;

            // Z
            minFz = System.Math.Abs(z1 - prevZ);
            if (minFz > TopVolumeBorder)
                minFz = TopVolumeBorder;

            dZ += (minFz);
            prevZ = z1;

            iterCnt++;
			MovementInCurrentSecond = false;
			DateTime now = DateTime.Now;
			// The window is measured from lastMeasuredSecond, not from a sample count. iterCnt is
			// at least 1 here because it was incremented just above, so the averages never divide
			// by zero.
			if ((now.Subtract(lastMeasuredSecond).TotalMilliseconds) > 1000)
			{
				


				vX = (dX / iterCnt);
				vY = (dY / iterCnt);
				vZ = (dZ / iterCnt);

                iterCnt = 0;
                dX = 0.0f;
                dY = 0.0f;
                dZ = 0.0f;

                // The else-if chain records only the first axis that passes. If vX is 0.045 and vY
                // is 0.05, MaxVolume becomes 0.045.
                if (vX >= VolumeOfTheGraph)
                {
                    MaxVolume = vX;
					MovementInCurrentSecond = true;

                }
                else if (vY >= VolumeOfTheGraph )
                {
                    MaxVolume = vY;
					MovementInCurrentSecond = true;
                }
                else if (vZ >= VolumeOfTheGraph )
                {
                    MaxVolume = vZ;
					MovementInCurrentSecond = true;
                }

                // A single still second ends detection at once, however many moving seconds came
                // before it.
                if (!MovementInCurrentSecond)
				{
                    Service._sensorManager.UnregisterListener(Service);
                    Service.MotionDetectionIsFinished(false);
                    CheckIsStarted = false;
                    return;
				}
				else if(quantityOfCheckedSeconds >= timeRangeSec)
				{
					Service._sensorManager.UnregisterListener(Service);
					CheckIsStarted = false;
					Service.MotionDetectionIsFinished(true);
					return;
				}
                

                // The window start advances only when detection continues. Both stop paths leave
                // it as is, because a restart takes a new baseline.
                lastMeasuredSecond = now;

                quantityOfCheckedSeconds ++;

            }
		}

	}
}
