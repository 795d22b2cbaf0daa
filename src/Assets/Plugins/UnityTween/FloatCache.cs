/*
 * Computes and memoizes powers of the fraction n/d and uses them as blending weights. Lines, cubic
 * Bézier curves and cubic Hermite curves are sampled at resolution+1 evenly spaced steps t =
 * i/resolution. CalculatePowerOf reduces n/d by its greatest common divisor, so equal fractions
 * such as 2/4 and 1/2 share one slot in a static cache keyed by exponent, then denominator, then
 * numerator. The Normalized variants run a curve from x 0 to 1 and keep only the y values.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatCache{
 
  private static Dictionary<int, Dictionary<int, Dictionary<int, float>>> cache = 
    new Dictionary<int, Dictionary<int, Dictionary<int, float>>>();

  public static float CalculatePowerOf(int n, int d, int o)
  {
    // Early exits skip the cache: 0/d is 0, d/d is 1, and exponent 1 is a plain division.
    if(n == 0) return 0f;
    if(n == d) return 1f;
    if(o == 1) return (float)n/(float)d;
    int a = d;
    int b = n;
    if(a < b)
    {
      int f = b;
      b = a;
      a = f;
    }
    // Euclid's algorithm leaves the GCD in b, e.g. n 6 and d 8 give a 8, b 6, then a 6, b 2, and 6
    // % 2 is 0, so 6/8 becomes 3/4.
    while (true) {
      if (b == 1) break;
      int f = a % b;
      if (f == 0) {
        break;
      } else {
        a = b;
        b = f;
      }
    }
    n = n / b;
    d = d / b;
    if(!cache.ContainsKey(o))
    {
      cache[o] = new Dictionary<int, Dictionary<int, float>>();
    }
    if(!cache[o].ContainsKey(d))
    {
      cache[o][d] = new Dictionary<int, float>();
    }
    if(cache[o][d].ContainsKey(n))
    {
      return cache[o][d][n];
    }
    float r = (float)n/(float)d;
    float x = r;
    // r starts at n/d and is multiplied by it o-1 more times, e.g. 3/4 with o 3 gives 0.421875.
    for(int i=1;i<o;i+=1)
    {
      r *= x;
    }
    cache[o][d][n] = r;
    return r;
  }

  public static float[] CreateLinerNormalized(float startVal,float endVal,int resolution)
  {
    Vector2[] vector = CreateLiner(new Vector2(0f,startVal),new Vector2(1f,endVal),resolution);
    float[] result = new float[vector.Length];
    for(int i=0;i<vector.Length;i+=1)
    {
      result[i] = vector[i].y;
    }
    return result;
  }

  public static float[] CreateHermiteNormalized(float startVal,Vector2 startVec,float endVal,Vector2 endVec,int resolution)
  {
    Vector2[] vector = CreateHermite(
      new Vector2(0f,startVal),startVec,new Vector2(1f,endVal),endVec,resolution);
    float[] result = new float[vector.Length];
    for(int i=0;i<vector.Length;i+=1)
    {
      result[i] = vector[i].y;
    }
    return result;
  }

  public static Vector2[] CreateLiner(Vector2 startPos,Vector2 endPos,int resolution)
  {
    int nResolution = resolution + 1;
    Vector2[] result = new Vector2[nResolution];
    for(int i=0;i<nResolution;i++)
    {
      // a is t and b is 1-t, so each point is a linear blend, e.g. resolution 4 and i 1 give 0.75
      // of start plus 0.25 of end.
      float a = FloatCache.CalculatePowerOf(i,resolution,1);
      float b = FloatCache.CalculatePowerOf((resolution-i),resolution,1);
      result[i] = startPos*b + endPos*a;
    }
    return result;
  }
  
  public static Vector2[] CreateBezier(Vector2 startPos,Vector2 startVector,Vector2 endPos,Vector2 endVector,int resolution)
  {
    int nResolution = resolution + 1;
    Vector2[] result = new Vector2[nResolution];
    for(int i=0;i<nResolution;i++)
    {
      float a = CalculatePowerOf(i,resolution,3);
      float b = CalculatePowerOf(i,resolution,2);
      float c = CalculatePowerOf(i,resolution,1);
      float d = CalculatePowerOf((resolution-i),resolution,3);
      float e = CalculatePowerOf((resolution-i),resolution,2);
      float f = CalculatePowerOf((resolution-i),resolution,1);
      // Uses the Bernstein weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3, with startVector and
      // endVector acting as the two absolute control points.
      result[i] = d*startPos+3*e*c*startVector+3*f*b*endVector+a*endPos;
    }
    return result;
  }


  public static Vector2[] CreateBezier(float startX,float startY,Vector2 relControlS,float endX,float endY,Vector2 relControlE,int resolution)
  {
  	Vector2 startPos = new Vector2(startX, startY);
  	Vector2 endPos = new Vector2(endX, endY);
  	// The control points are given relative to their end points and are made absolute here.
  	return CreateBezier(startPos, startPos + relControlS, endPos, endPos + relControlE, resolution);
  }

  public static Vector2[] CreateHermite(Vector2 startPos,Vector2 startVector,Vector2 endPos,Vector2 endVector,int resolution)
  {
    int nResolution = resolution + 1;
    Vector2[] result = new Vector2[nResolution];
    for(int i=0;i<nResolution;i++)
    {
      float a = CalculatePowerOf(i,resolution,3);
      float b = CalculatePowerOf(i,resolution,2);
      float c = CalculatePowerOf(i,resolution,1);
      // Expanded Hermite polynomial with startVector and endVector as tangents; at t 0 it gives
      // startPos, and at t 1 the terms sum to endPos.
      result[i] = (2*startPos+startVector-2*endPos+endVector)*a
      +(-3*startPos-2*startVector+3*endPos-endVector)*b
      +startVector*c
      +startPos;
    }
    return result;
  }
}
