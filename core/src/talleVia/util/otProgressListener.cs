/*
 * Tracks a process for an object: its start, its finish, and its progress as an amount out of a
 * total.
 */
using System;

namespace core.talleVia.util
{
	internal interface otProgressListener
	{
		void ProcessStarted (Object forObject);

		void ProcessFinished (Object forObject);

		void ProcessProgress (Object forObject, int progressAmount, int totalAmount);
	}
}
