/*
 * Advances a small animation clock held in time, under several stepping rules that callers choose
 * by method. Each variant is called once per tick with a delta time and stores the state it is
 * given or derives. prepare_length and working_length split the clock into a lead-in phase and a
 * looping working phase, and power scales the speed or picks the direction. StepPoweredClamped2
 * uses prepare_length as a separate wrapping accumulator.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public struct AnimData
{
	public float time;

	public float prepare_length;

	public float working_length;

	public uint state;

	public float power;

	public const int dataLen = 20;

	/// <summary>
	/// Any nonzero state advances time by dt*power and wraps once past 1, e.g. 0.9 plus 0.3 becomes
	/// 0.2; state 0 freezes time.
	/// </summary>
	public void Step01(uint _state, float _dt)
	{
		this.state = _state;
		if (this.state >= 1U)
		{
			this.time += _dt * this.power;
			if (this.time > 1f)
			{
                this.time -= 1f;
			}
		}
	}

	/// <summary>
	/// State 1 runs forward and loops inside the working phase: with prepare 1 and working 2, time
	/// 3.1 wraps to 1.1. Otherwise the clock rewinds through the prepare phase to 0, or, if it is
	/// in the working phase, plays on to the end and snaps to prepare_length, so later calls rewind
	/// it.
	/// </summary>
	public void Step(uint _state, float _dt)
	{
		this.state = _state;
		if (this.state == 1U)
		{
			this.time += _dt;
			if (this.time > this.prepare_length + this.working_length)
			{
				this.time -= this.working_length;
			}
		}
		else if (this.time > 0f)
		{
			if (this.time <= this.prepare_length)
			{
				this.time -= _dt;
				if (this.time < 0f)
				{
					this.time = 0f;
				}
			}
			else
			{
				this.time += _dt;
				if (this.time > this.prepare_length + this.working_length)
				{
					this.time = this.prepare_length;
				}
			}
		}
	}

	/// <summary>
	/// Power above 0.1 plays forward, otherwise backward, clamped to [0, total - 0.001]; state is
	/// _tar_state only while time sits at that upper clamp, else 0.
	/// </summary>
	public void StepPoweredClamped(float _power, float _dt, uint _tar_state)
	{
		this.power = _power;
		float num = this.prepare_length + this.working_length - 0.001f;
		if (this.power > 0.1f)
		{
			this.time += _dt;
			if (this.time > num)
			{
				this.time = num;
			}
		}
		else
		{
			this.time -= _dt;
			if (this.time < 0f)
			{
				this.time = 0f;
			}
		}
		this.state = ((this.time < num) ? 0U : _tar_state);
	}

	/// <summary>
	/// Clamps against working_length alone. While powered, prepare_length grows by power*dt and
	/// wraps at 30. When unpowered, values above 15 drop by 30 and then decay by 3% per call toward
	/// 0.
	/// </summary>
	public void StepPoweredClamped2(float _power, float _dt, uint _tar_state)
	{
		this.power = _power;
		float num = this.working_length - 0.001f;
		if (this.power > 0.1f)
		{
			this.time += _dt;
			if (this.time > num)
			{
				this.time = num;
			}

			this.prepare_length += _power * _dt;
            if (this.prepare_length > 30f)
			{
                this.prepare_length -= 30f;
			}
		}
		else
		{
			this.time -= _dt;
			if (this.time < 0f)
			{
				this.time = 0f;
			}
			if (this.prepare_length > 15f)
			{
                this.prepare_length -= 30f;
			}
			this.prepare_length *= 0.97f;
		}
		this.state = ((this.time < num) ? 0U : _tar_state);
	}

	/// <summary>
	/// With prepare_length 0 the clock loops over working_length at dt*power*speed; otherwise the
	/// prepare phase runs at plain dt and the working phase at the scaled rate, and states other
	/// than 1 behave as in Step.
	/// </summary>
	public void Step2(uint _state, float _dt, float _power, float _speed)
	{
		this.state = _state;
		this.power = _power;
		if (this.prepare_length == 0f)
		{
			if (this.state == 1U)
			{
				this.time += _dt * this.power * _speed;
				if (this.time > this.working_length)
				{
					this.time -= this.working_length;
					return;
				}
			}
		}
		else if (this.state == 1U)
		{
			if (this.time < this.prepare_length)
			{
				this.time += _dt;
			}
			else
			{
				this.time += _dt * this.power * _speed;
			}
			if (this.time > this.prepare_length + this.working_length)
			{
				this.time -= this.working_length;
				return;
			}
		}
		else if (this.time > 0f)
		{
			if (this.time <= this.prepare_length)
			{
				this.time -= _dt;
				if (this.time < 0f)
				{
					this.time = 0f;
					return;
				}
			}
			else
			{
				this.time += _dt;
				if (this.time > this.prepare_length + this.working_length)
				{
					this.time = this.prepare_length;
				}
			}
		}
	}
}
