/*
 * Pairs a base SpriteRenderer with a copy drawn 0.22 units higher for double-height sprites and
 * remembers the base's starting position. The constructor sets only Base; Double must be assigned
 * before use.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.UI;

public class SpriteRendererDX {
	private static readonly Vector3 double_shift = new Vector3(0f, 0.22f);
	public SpriteRenderer Base;
	public SpriteRenderer Double;

	Vector3 original_position;

	static readonly int[,] mpart_dimensions = new int[,] {
		{1,1}, {1,2}, {2,1}, {2,2}, {2,3}, {3,2}, {3,3},
		{2,4}, {4,2}, {2,5}, {5,2}, {3,4}, {4,3}, {2,7},
		{7,2}, {4,4}
	};

	public SpriteRendererDX(SpriteRenderer base_renderer) {
		Base = base_renderer;
		original_position = Base.transform.position;
	}

	public void HideDouble() {
		Double.sprite = null;
	}

	public void ShowDouble() {
		Double.sprite = Base.sprite;
		UpdateDoublePosition();
	}

	public void UpdateDoublePosition() {
		Double.transform.SetPositionAndRotation(Base.transform.position + double_shift, Quaternion.identity);
	}

	public void ResetPosition() {
		Base.transform.SetPositionAndRotation(original_position, Quaternion.identity);
		UpdateDoublePosition();
	}

	public void SetColor(Color c) {
		Base.color = c;
		Double.color = c;
	}

	public void SetMPartOffset(byte data) {
		// The low nibble is the part and the high nibble, 0 to 15, one of the 16 size rows; 0x31
		// is part 1 of a 2 by 2 object, giving offsets 0 and 1 and a shift of (-24, -12) px. The
		// last part, w*h-1, is not moved.
		byte mpart = (byte)(data & 0x0F);
		byte mflags = (byte)(data >> 0x04);

		if (mpart == mpart_dimensions[mflags, 0]*mpart_dimensions[mflags, 1] - 1)
			return;

		Vector3 shift;

		byte parts_x_off = (byte)(mpart/mpart_dimensions[mflags, 0]);
		byte parts_y_off = (byte)(mpart % mpart_dimensions[mflags, 0]);

		// seems weird but it works, trust me
		shift = new Vector3(
			Viewport.PxToUnit(-24*(parts_y_off - parts_x_off)),
			Viewport.PxToUnit(-12*(mpart_dimensions[mflags, 0] - 1 - parts_y_off + (mpart_dimensions[mflags, 1] - 1 - parts_x_off)))
			);

		// Translate adds to the current position, so calls accumulate unless ResetPosition runs
		// between them.
		Base.transform.Translate(shift);
	}
}
