/*
 * Checks the Mediator singleton's rules for callbacks registered under a string id. SendMessage
 * runs only the first registered callback and returns its result, and Unregister removes one
 * registration at a time. Each test uses its own id because Instance is shared across tests.
 */
using System;
using System.Collections.Generic;
using Livewire316.Utilities;
using Xunit;

namespace Livewire316.Tests
{
    // Every dialog WindowMain opens goes through these rules of the Mediator.
    public class MediatorTests
    {
        [Fact]
        public void OnlyTheFirstCallbackForAnIdRunsAndItsResultComesBack()
        {
            var ran = new List<string>();
            Func<object, object> first = message => { ran.Add("first:" + message); return true; };
            Func<object, object> second = message => { ran.Add("second"); return false; };
            Mediator.Instance.Register("Test First Window", first);
            // The second registration is kept but never runs.
            Mediator.Instance.Register("Test First Window", second);

            object result = Mediator.Instance.SendMessage("Test First Window", "detector");

            Assert.Equal(true, result);
            Assert.Equal(new[] { "first:detector" }, ran);
        }

        [Fact]
        public void UnregisterRemovesOneCopyAndDropsTheIdOnceNoneIsLeft()
        {
            int calls = 0;
            // Each call returns the new count, boxed.
            Func<object, object> callback = message => ++calls;
            Mediator.Instance.Register("Test Twice Window", callback);
            Mediator.Instance.Register("Test Twice Window", callback);

            Mediator.Instance.Unregister("Test Twice Window", callback);
            // One of the two copies remains, so the call runs once and returns 1.
            Assert.Equal(1, Mediator.Instance.SendMessage("Test Twice Window", null));

            Mediator.Instance.Unregister("Test Twice Window", callback);
            // Once no copy is left the id is removed, so SendMessage throws instead of returning
            // null.
            Assert.Throws<KeyNotFoundException>(() => Mediator.Instance.SendMessage("Test Twice Window", null));
        }
    }
}
