/*
 * Fills a vertex array with four triangles per grid cell, laying a resX by resY grid over a square
 * of side unitSize centred on the origin. Callbacks receive the cell indices and a triangle index
 * from 0 to 3, and return that triangle's z rotation in degrees, extra offset and scale. At scale
 * 1, angle 0 and zero offset, the four triangles are top, right, bottom and left wedges meeting at
 * the cell centre. The array must hold at least resX*resY*12 vectors.
 */
using UnityEngine;
using System.Collections
	;

public class MeshVector {

    public static void CreateMeshPosFor5(
		Vector3[] source,
		float unitSize,
		int resX,
		int resY,
		System.Func<int ,int ,int, float> forAngle,
		System.Func<int ,int ,int, Vector3> forOffset,
		System.Func<int ,int ,int, float> forScale
	)
	{
		float pX = unitSize/resX;
		float pY = unitSize/resY;
		float hX = pX/2;
		float hY = pY/2;
		float qX = hX/2;
		float qY = hY/2;

		for(int i=0;resX>i;i++)
		{
			for(int j=0;resY>j;j++)
			{
				// Each cell owns 12 consecutive slots, ordered row by row; with resX 4, cell i=1,
				// j=2 starts at (1+2*4)*12=108.
				int f = (i + (j * resX)) * 12;

				// Lower-left corner of the cell; for example, unitSize 2 and resX 4 give pX 0.5,
				// so column 1 starts at x=-1+0.5=-0.5.
				float x = -(unitSize/2) + pX * i;
				float y = -(unitSize/2) + pY * j;

				float s = forScale(i,j,0);
				// Slots are not grouped per triangle: triangle 0 writes 0,1,4, triangle 1 writes
				// 2,5,6, triangle 2 writes 3,7,8 and triangle 3 writes 9,10,11. Any index buffer
				// must follow this layout. Corners are set relative to the triangle's bounding-box
				// centre, so scale and rotation act about that point.
				source[f+1].Set(
					-hX*s, qY*s, 0
				);
				source[f+0].Set(
					hX*s, qY*s, 0
				);
				source[f+4].Set(
					0 , -qY*s, 0
				);
				// Rotation is about the z axis only, so the triangle stays in its plane; only the
				// offset callback can add depth.
				Quaternion q = Quaternion.Euler(0,0,forAngle(i,j,0));
				source[f+1] = q * source[f+1];
				source[f+0] = q * source[f+0];
				source[f+4] = q * source[f+4];
				// Moves triangle 0 to the upper half, a quarter cell above the cell centre; with
				// pY 0.5 its centre sits at y+0.25+0.125=y+0.375.
				Vector3 o = new Vector3(x+hX, y+hY+qY, 0) + forOffset(i,j,0);
				
				source[f+1] = source[f+1]+o;
				source[f+0] = source[f+0]+o;
				source[f+4] = source[f+4]+o;

				s = forScale(i,j,1);
				source[f+6].Set(
					-qX*s,0,0
				);
				source[f+5].Set(
					qX*s,hY*s,0
				);
				source[f+2].Set(
					qX*s, -hY*s,0
				);
				q = Quaternion.Euler(0,0,forAngle(i,j,1));
				source[f+6] = q * source[f+6];
				source[f+5] = q * source[f+5];
				source[f+2] = q * source[f+2];
				o = new Vector3(x+hX+qX, y+hY, 0) + forOffset(i,j,1);
				
				source[f+6] = source[f+6]+o;
				source[f+5] = source[f+5]+o;
				source[f+2] = source[f+2]+o;

				s = forScale(i,j,2);
				source[f+7].Set(
					hX*s, -qY*s,0
				);
				source[f+3].Set(
					-hX*s, -qY*s,0
				);
				source[f+8].Set(
					0, qY*s,0
				);
				q = Quaternion.Euler(0,0,forAngle(i,j,2));
				source[f+7] = q * source[f+7];
				source[f+3] = q * source[f+3];
				source[f+8] = q * source[f+8];
				o = new Vector3(x+hX, y+hY-qY, 0) + forOffset(i,j,2);
				
				source[f+7] = source[f+7]+o;
				source[f+3] = source[f+3]+o;
				source[f+8] = source[f+8]+o;


				s = forScale(i,j,3);
				source[f+11].Set(
					qX*s, 0,0
				);
				source[f+9].Set(
					-qX*s, -hY*s,0
				);
				source[f+10].Set(
					-qX*s,hY*s,0
				);
				q = Quaternion.Euler(0,0,forAngle(i,j,3));
				source[f+11] = q * source[f+11];
				source[f+9] = q * source[f+9];
				source[f+10] = q * source[f+10];
				o = new Vector3(x+hX-qX, y+hY, 0) + forOffset(i,j,3);
				
				source[f+11] = source[f+11]+o;
				source[f+9] = source[f+9]+o;
				source[f+10] = source[f+10]+o;
			}
		}
	}	
}
