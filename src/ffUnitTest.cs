/*
 * Static test methods for ff values: conversion from and to float, comparison, ToString and the
 * arithmetic operators, each logging a Unity error when a result differs from its expectation.
 * Expected results are either another ff built from a plain number or a pair passed to the
 * two-argument Compare; in these tests each pair equals the plain result as first number times ten
 * to the second, e.g. 1.02 and 2 for 100 + 2. Some checks return false at the first mismatch,
 * others only log and continue, and a few cases are computed or logged without any check.
 */
using UnityEngine;

public class ffUnitTest {
   static bool ffOperatorTest() {
      ff floatFixed = 1;
      if(floatFixed.Compare(1, 0) == false) {
         Debug.LogError("a = " + floatFixed);
         return false;
      }
      floatFixed = 220;
      if(floatFixed.Compare(2.2f, 2) == false) {
         Debug.LogError("a = " + floatFixed);
         return false;
      }

      // Zero built from float and int literals must compare equal in every pairing.
      ff A = 0f, B = 0, C = 0f;

      if(A.Compare(B) == false || A.Compare(C) == false || B.Compare(C) == false) {
         Debug.LogError("Error with 0 value");
         return false;
      }

      // These conversions and comparisons with 12 are only logged, not checked.
      ff f = new ff(2f, 39);
      float flo = f;
      Debug.Log(flo);
      Debug.Log(f > 12f);
      f = new ff(2f, -400);
      flo = f;
      Debug.Log(f > 12f);
      Debug.Log(flo);
      return true;
   }

   static bool ffToStringTest() {
      // Logs each of 99 doublings starting from 2 for reading in the console; always returns true.
      ff A = 2;
      for(int i = 1; i < 100; i++) {
         A *= 2;
         Debug.Log("2^" + i + " = " + A.ToString());
      }
      return true;
   }

   /// <summary>
   /// Each case tests the comparison that should be false and logs when it holds: mixed second
   /// arguments (0.667 against 3.81), signs, zero, equal values both ways, large negatives and
   /// small fractions. Returns true regardless.
   /// </summary>
   static bool SuperiorToOperatorTest() {
      ff a = new ff(6.67f, -1);
      ff b = new ff(3.81f, 0);
      if(a > b) {
         Debug.LogError(a + " > " + b);
      }
      a = 1;
      b = 2;
      if(a > b) {
         Debug.LogError("a = " + a);
      }
      a = 5000;
      b = -20;
      if(a < b) {
         Debug.LogError("a = " + a);
      }

      a = 0.000025f;
      b = 0;
      if(a < b) {
         Debug.LogError("a = " + a);
      }

      a = 0.5f;
      b = 0;
      if(a < b) {
         Debug.LogError("a = " + a);
      }

      a = -0.5f;
      b = 0;
      if(a > b) {
         Debug.LogError("a = " + a);
      }

      a = 0.5f;
      b = 0.5f;
      if(a > b) {
         Debug.LogError("a = " + a);
      }

      a = 0.5f;
      b = 0.5f;
      if(a < b) {
         Debug.LogError("a = " + a);
      }

      a = -5000;
      b = -20;
      if(a > b) {
         Debug.LogError("a = " + a);
      }

      a = -30;
      b = -50;
      if(a < b) {
         Debug.LogError("a = " + a);
      }

      a = 0.001f;
      b = 0.01f;
      if(a > b) {
         Debug.LogError("a = " + a);
      }

      a = -0.001f;
      b = -0.01f;
      if(a < b) {
         Debug.LogError("a = " + a);
      }

      a = -0.001f;
      b = 0.01f;
      if(a > b) {
         Debug.LogError("a = " + a);
      }
      return true;
   }

   static bool PlusOperatorTest() {
      ff a = 100;
      ff b = 2;

      ff c = a + b;
      if(c.Compare(1.02f, 2) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 100;
      b = 220;
      c = a + b;
      if(c.Compare(3.2f, 2) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 800;
      b = 800;

      c = a + b;
      if(c.Compare(1.6f, 3) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 999;
      b = 80;
      c = a + b;
      if(c.Compare(1.079f, 3) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 1000;
      b = 1005;
      c = a + b;
      if(c.Compare(2.005f, 3) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // Adding 1 to 1e12 is expected to leave the value unchanged, while 1e9 + 1 is expected to
      // read as the pair 1 and 9.
      a = 1000000000000f;
      b = 1;
      c = a + b;
      if(c.Compare(a) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 1000000000;
      b = 1;
      c = a + b;
      if(c.Compare(1f, 9) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 100;
      b = 0;
      c = a + b;
      if(c.Compare(a) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = -100;
      b = -10;
      ff result = -110;
      c = a + b;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = -10.5f;
      b = -2.3f;
      result = -12.8f;
      c = a + b;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = -10.5f;
      b = 110.6f;
      result = 100.1f;
      c = a + b;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // From here, int and float operands on either side are mixed with ff, including subtraction;
      // these checks log but let the test continue.
      int inter = 42;
      b = 42.5f;
      c = inter + b;
      result = 84.5f;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
      }

      inter = -42105;
      b = 12.57f;
      c = inter + b;
      result = -42092.43f;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
      }

      a = 20;
      c = a + 1;
      result = 21;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
      }

      a = 20;
      c = a + 2.2f;
      result = 22.2f;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
      }

      a = 20;
      c = a - 1f;
      result = 19f;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
      }

      a = 22;
      c = a - 2;
      result = 20f;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
      }
      return true;
   }

   static bool MinusOperatorTest() {
      // Covers subtracting zero, cancelling to zero, and both orders of 20000 and 1000, expected
      // as 1.9 and -1.9 with 4.
      ff a = 42, b = 0;
      ff result = a - b;
      if(result.Compare(a) == false) {
         Debug.LogError("c = " + result);
         return false;
      }
      a = 666;
      b = 666;
      ff expected = 0;
      result = a - b;
      if(result.Compare(expected) == false) {
         Debug.LogError("c = " + result);
         return false;
      }
      a = 20000;
      b = 1000;
      result = a - b;
      if(result.Compare(1.9f, 4) == false) {
         Debug.LogError("c = " + result);
         return false;
      }
      a = 1000;
      b = 20000;
      result = a - b;
      if(result.Compare(-1.9f, 4) == false) {
         Debug.LogError("c = " + result);
         return false;
      }
      a = 0.1f;
      b = 0.05f;
      expected = 0.05f;
      result = a - b;
      if(result.Compare(expected) == false) {
         Debug.LogError("c = " + result);
         return false;
      }
      return true;
   }

   static bool TimesOperatorTest() {
      ff a = 100;
      float b = 2;

      ff c = a * b;
      ff result = 200;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
         Debug.LogError("result = " + result);
         return false;
      }

      // 0.1 times 0.1 is expected to equal an ff built from 0.01, both with a float right operand
      // and a float variable.
      a = 0.1f;
      b = 0.1f;
      c = a * b;
      result = 0.01f;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      float inter = 0.1f;
      c = a * inter;
      if(c.Compare(result) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // 100000 times -25.42 is -2542000, expected as the pair -2.542 and 6.
      a = 100000;
      b = -25.42f;
      c = a * b;
      if(c.Compare(-2.542f, 6) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 0;
      b = 42666.125f;
      c = a * b;
      if(c.Compare(0, 0) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      ff left = 42;
      ff right = -0.1f;
      c = left * right;
      if(c.Compare(-4.2f, 0) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      left = 0;
      right = 42;
      c = left * right;
      if(c.Compare(0, 0) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      left = 42;
      right = 0;
      c = left * right;
      if(c.Compare(0, 0) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // float.MaxValue squared, and Mathf.Pow(10f, 50f), exceed float range (the latter is
      // positive infinity); the products are computed only, showing whether the operators run
      // without throwing.
      left = float.MaxValue;
      right = float.MaxValue;
      c = left * right;

      c = left * Mathf.Pow(10f, 50f);
      return true;
   }

   static bool DivideOperatorTest() {
      ff a = 1000f;
      ff b = 100;

      ff c = a / b;
      if(c.Compare(1f, 1) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // 1 / -500 is -0.002, expected as the pair -2 and -3.
      a = 1;
      b = -500;
      c = a / b;
      if(c.Compare(-2f, -3) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      a = 0;
      b = 12;
      c = a / b;
      if(c.Compare(0f, 0) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // Dividing by zero is expected to return the dividend unchanged, so 12 / 0 compares equal to
      // 12.
      a = 12;
      b = 0;
      c = a / b;
      if(c.Compare(a) == false) {
         Debug.LogError("c = " + c);
         return false;
      }

      // Computed without a check, like the overflow products above.
      a = float.MaxValue;
      b = -2f * Mathf.Pow(10, 20);
      c = a / b;

      // 0.1 / 0.00000001 is 10000000, expected as the pair 1 and 7.
      a = 0.1f;
      b = 0.00000001f;
      c = a / b;
      if(c.Compare(1, 7) == false) {
         Debug.LogError("c = " + c);
         return false;
      }
      return true;
   }
}
