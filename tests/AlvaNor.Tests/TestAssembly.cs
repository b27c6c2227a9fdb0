// The bunit tests share the model's static memento container (LccMementoContainer.StateChanged): an edit in one
// test re-renders the components of another, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
