/*
 * Tests ChunkBy splitting and the way RtdDataService.Connect parses a request array. A request
 * holds the method name, column indexes joined with '*', an item index, an argument name and a
 * comma-separated value. A valid request answers with one #N/A per requested column, and each bad
 * part shown yields "Invalid Request".
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelnoTo;

namespace TelnoToTests {
    [TestClass]
    public class RtdDataServiceTest {
        RtdServerMethods mMethods = new RtdServerMethods();

        [TestMethod]
        public void TestChunkBy() {
            // Eight items: size 10 gives one chunk, 4 splits evenly into two, and 5 leaves a
            // shorter last chunk of three.
            List<int> toBeChunk = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 };
            List<List<int>> chunk = toBeChunk.ChunkBy(10);
            Assert.AreEqual(1, chunk.Count);
            CollectionAssert.AreEqual(new List<int> { 0, 1, 2, 3, 4, 5, 6, 7}, chunk[0]);

            List<List<int>> chunk2 = toBeChunk.ChunkBy(4);
            Assert.AreEqual(2, chunk2.Count);
            CollectionAssert.AreEqual(new List<int> { 0, 1, 2, 3 }, chunk2[0]);
            CollectionAssert.AreEqual(new List<int> { 4, 5, 6, 7 }, chunk2[1]);

            List<List<int>> chunk3 = toBeChunk.ChunkBy(5);
            Assert.AreEqual(2, chunk3.Count);
            CollectionAssert.AreEqual(new List<int> { 0, 1, 2, 3, 4 }, chunk3[0]);
            CollectionAssert.AreEqual(new List<int> { 5, 6, 7 }, chunk3[1]);
        }

        [TestMethod]
        public void TestParseParameters() {
            RtdDataService service = new RtdDataService(null);

            Array validNa = new[] { "Quote", "0*1*2*3*4", "1", "SecurityText", "BHP.ASX,NAB.ASX,ANZ.ASX" };
            // Five column indexes give five #N/A placeholders joined by character 30, the same
            // separator GetArrayAsString uses.
            Assert.AreEqual(String.Format("#N/A{0}#N/A{1}#N/A{2}#N/A{3}#N/A", Convert.ToChar(30), Convert.ToChar(30), Convert.ToChar(30), Convert.ToChar(30)), service.Connect(0, ref validNa, false));

            Array wrongMethod = new[] { "Quote1", "0*1*2*3*4", "1", "SecurityText", "BHP.ASX,NAB.ASX,ANZ.ASX" };
            Assert.AreEqual("Invalid Request", service.Connect(1, ref wrongMethod, false));

            // A negative column index (-2) is rejected.
            Array invalidColumnIndex1 = new[] { "Quote", "0*1*2*3*-2", "1", "SecurityText", "BHP.ASX,NAB.ASX,ANZ.ASX" };
            Assert.AreEqual("Invalid Request", service.Connect(2, ref invalidColumnIndex1, false));

            // The third element must be numeric, so "a" is rejected.
            Array invalidColumnIndex2 = new[] { "Quote", "0*1*2*3*4", "a", "SecurityText", "BHP.ASX,NAB.ASX,ANZ.ASX" };
            Assert.AreEqual("Invalid Request", service.Connect(3, ref invalidColumnIndex2, false));

            Array wrongArgumentName = new[] { "Quote", "0*1*2*3*4", "1", "Security", "BHP.ASX,NAB.ASX,ANZ.ASX" };
            Assert.AreEqual("Invalid Request", service.Connect(4, ref wrongArgumentName, false));

            // Item index 4 is out of range for a three-item list, whose indexes run 0 to 2.
            Array wrongNumberArgument1 = new[] { "Quote", "0*1*2*3*4", "4", "SecurityText", "BHP.ASX,NAB.ASX,ANZ.ASX" };
            Assert.AreEqual("Invalid Request", service.Connect(4, ref wrongNumberArgument1, false));

            // Requests that stop before the argument name or its value, with three or four
            // elements, are rejected.
            Array wrongNumberArgument2 = new[] { "Quote", "0*1*2*3*4", "2" };
            Assert.AreEqual("Invalid Request", service.Connect(4, ref wrongNumberArgument2, false));

            Array wrongNumberArgument3 = new[] { "Quote", "0*1*2*3*4", "2", "SecurityText" };
            Assert.AreEqual("Invalid Request", service.Connect(4, ref wrongNumberArgument3, false));
        }
    }
}
