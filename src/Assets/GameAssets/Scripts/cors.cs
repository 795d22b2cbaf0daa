using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 아래 코드는 수신자가 이 메소드를 Coroutine Task화 하는 방법을 보여주는 예시입니다.
/// </summary>
public static class cors
{
    // 코루틴 케이스 시작.

    #region 예시 1.

    /// <summary>
    /// 복잡한 인자가 없는 경우
    /// </summary>
    public static IEnumerator SimpleMoveProc(GameObject g)
    {
        int ttl = 300;
        // Runs 300 frames, one unit per frame.
        while(ttl-- > 0)
        {
            g.transform.Translate(1, 0, 0);
            yield return null;
        }
    }

    #endregion

    #region 예시 2.

    public static IEnumerator MoveProc(GameObject g, Action<GameObject> r)
    {
        int ttl = 300;

        while(ttl-- > 0)
        {
            g.transform.Translate(1, 0, 0);
            yield return null;
        }

        // Called once after the 300 frames, and never if the coroutine is stopped earlier.
        r(g);
    }
    #endregion

    #region 예시 3.
    /// <summary>
    /// 인자가 하나 있으면서 결과가 있는 경우
    /// </summary>
    /// <param name="input">입력 값. 외부에서 input이 null일 경우 여기서 String.Empty로 변경해야 함</param>
    /// <param name="Result">결과를 반환해주는 메소드.</param>
    public static IEnumerator Proc1(string input, Action<string> Result)
    {
        if(input == null) input = string.Empty;

        var res = input + "_";

        // Result is delivered before the first yield, so the caller gets it even if the coroutine
        // is not resumed.
        Result(res);
        yield return null;

        // Logged one frame later.
        Debug.Log(res);
    }
    #endregion

    #region 예시 4.
    /// <summary>
    /// 인자가 하나 있으며, 결과가 있고, 코루틴 진행중 에러가 발생하는 경우.
    /// </summary>
    /// <param name="input">입력 값. 외부에서 input이 null일 경우 여기서 String.Empty로 변경해야 함</param>
    /// <param name="Result">결과를 반환해주는 메소드.</param>
    public static IEnumerator Proc2(string input, Action<string> Result)
    {
        if(input == null) input = string.Empty;

        var res = input + "*";

        // The result is delivered before the error, so callers can get both.
        Result(res);
        yield return null;

        // Thrown on the second step, after one frame, not when the coroutine starts.
        throw new Exception("scheduled Error");
    }
    #endregion

    #region 예시 9.

    public class MovingClass : TaskClass<GameObject>
    {
        public IEnumerator Process(GameObject g)
        {
            // Never ends on its own, so the caller has to stop it.
            while(true)
            {
                var x = LocalRandom.Instance.Next(-10, 10);
                var y = LocalRandom.Instance.Next(-10, 10);
                var z = 0;

                g.transform.Translate(x, y, z);

                yield return null;
            }
        }
    }
    #endregion

    // 코루틴 케이스 끝.
}
