/*
 * Checks the SerializationHelpers byte formats and the small pure helpers, all without starting a
 * scene. The mesh data is serialized and deserialized again, a corrupted length is checked, and a
 * texture goes out as JPG and comes back. The SHA-256 helper and Request.GetError are compared
 * against fixed strings. Both clients' grey compensation is checked to clamp ColorMult at the dark
 * and light extremes.
 */
using System;
using SkiaSharp;
using UnityEngine;
using Xunit;

public class SerializationTests
{
	[Fact]
	public void Mesh_round_trip_keeps_every_array()
	{
		var mesh = new Mesh
		{
			vertices = new[] { new Vector3(1, 2, 3), new Vector3(-4, 5.5f, 6), new Vector3(0, 0, 1) },
			normals = new[] { new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0) },
			uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 1) },
			triangles = new[] { 0, 1, 2 },
		};

		var copy = SerializationHelpers.GetDeserializedMesh(SerializationHelpers.GetSerializedMesh(mesh));

		Assert.Equal(mesh.vertices, copy.vertices);
		Assert.Equal(mesh.normals, copy.normals);
		Assert.Equal(mesh.uv, copy.uv);
		Assert.Equal(mesh.triangles, copy.triangles);
	}

	[Fact]
	public void Mesh_block_length_past_the_end_throws()
	{
		var data = SerializationHelpers.GetSerializedMesh(new Mesh { vertices = new[] { new Vector3(1, 2, 3) } });
		// The int 1000 is written over the first four bytes, where the test takes the block length
		// to be. That length claims far more bytes than a one-vertex mesh produces, so reading
		// must stop with the exception.
		BitConverter.GetBytes(1000).CopyTo(data, 0);

		Assert.Throws<ArgumentOutOfRangeException>(() => SerializationHelpers.GetDeserializedMesh(data));
	}

	[Fact]
	public void Texture_sent_as_jpg_comes_back_with_its_size()
	{
		// The image comes from the Resources folder beside the test binaries, as a PNG or JPG
		// named mammo2.
		var image = (Texture2D)Resources.Load("mammo2");

		var received = SerializationHelpers.GetDeserializedTexture2D(SerializationHelpers.GetSerializedTexture2DAsJPG(image, 75));

		// JPG is lossy, so only the size is compared: 512 by 384 must survive the round trip.
		Assert.Equal((512, 384), (received.width, received.height));
	}
}

public class RequestTests
{
	[Fact]
	public void Sha256_of_a_known_string()
	{
		// This is the standard SHA-256 digest of "abc", written in lowercase hex.
		Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", SHA.ComputeHashSha256("abc"));
	}

	[Fact]
	public void GetError_gives_the_listed_sentence_and_nothing_for_an_unlisted_error()
	{
		Assert.Equal("Connection attempt failed, possibly because of internal connectivity problems.", Request.GetError(NetworkConnectionError.ConnectionFailed));
		// 999 is cast to the enum and is not a value the lookup lists, so the expected result is
		// an empty string and not an exception.
		Assert.Equal(string.Empty, Request.GetError((NetworkConnectionError)999));
	}
}

public class GreyCompensationTests
{
	/// <summary>
	/// Builds a 200 by 200 PNG of one grey level and decodes it through LoadImage, so the code
	/// under test reads real decoded pixels.
	/// </summary>
	static Texture2D Solid(byte grey)
	{
		using var bitmap = new SKBitmap(200, 200);
		bitmap.Erase(new SKColor(grey, grey, grey));
		using var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
		var texture = new Texture2D(1, 1);
		texture.LoadImage(png.ToArray());
		return texture;
	}

	[Theory]
	[InlineData(0, 1f)]
	[InlineData(255, 0f)]
	public void ColorMult_is_clamped_for_dark_and_light_textures(byte grey, float expected)
	{
		// ColorMult starts at -1, so if the method left it untouched both cases would fail.
		float colorMult = -1, enhanceLight = 0;
		Client2.ComputeGreyValueCompensation(Solid(grey), ref colorMult, ref enhanceLight);
		Assert.Equal(expected, colorMult);

		// The value is reset before the second client runs, so its result cannot be left over from
		// the first.
		colorMult = -1;
		ClientCardboard.ComputeGreyValueCompensation(Solid(grey), ref colorMult, ref enhanceLight);
		Assert.Equal(expected, colorMult);
	}
}
