CREATE TABLE batch_proctrack (
    workflow_name     VARCHAR(100) PRIMARY KEY,
    proc_id           INTEGER,
    current_task_name VARCHAR(100)
);

CREATE TABLE batch_tasktrack (
    workflow_name VARCHAR(100),
    task_name     VARCHAR(100),
    status        VARCHAR(20),
    start_time    TIMESTAMP,
    end_time      TIMESTAMP,
    PRIMARY KEY (workflow_name, task_name)
);
