/*
 * Shares one Mersenne Twister generator across the process, seeded once from the UTC tick count,
 * and uses it for chance rolls, hex strings and value sets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LocalRandom {

	static System.Random instance;

	public LocalRandom() {}

    static LocalRandom() {
        instance = new jp.zallera.PseudoRandom.MersenneTwister((uint)System.DateTimeOffset.Now.UtcTicks);
    }

	public static System.Random Instance {
		get {
			return instance;
		}
    }

    public static bool Challenge(int num, int den) {
        System.Random r = Instance;
        // c falls in 0..den-1, so num of the den values pass: Challenge(1, 4) is true about one
        // time in four.
        int c = r.Next(den);
        return c < num;
    }

    public static string RandomString {
		get {
			return string.Format ("{0:X8}", Instance.Next ());
		}
	}

    public static int[] CreateRandomSet(int min, int max) {
        return CreateRandomSet(min, max, max - min + 1);
    }

    public static int[] CreateRandomSet(int min, int max, int amount) {
        int[] a = new int[(max - min + 1)];

        for (int i = min; i <= max; i++) {
            a[i - min] = i;
        }

        List <int> src = new List <int>(a);
        List <int> result = new List <int>();

        for (int i = 0; i < amount; i++) {

            if (src.Count == 0) {
                // Once all max - min + 1 values are drawn, each further slot gets 0.
                result.Add(0);
                continue;
            }

            result.Add(src.ChooseAndRemoveOne());
        }

        return result.ToArray();
    }
}
