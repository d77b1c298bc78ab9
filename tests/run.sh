#!/usr/bin/env bash
# Starts the database, builds the program and runs each of its jobs against fresh rows.
cd "$(dirname "$0")/.."
bash stubs/start-db.sh && dotnet build -nologo -v q >/dev/null || exit 1
export PGPASSWORD=batch MONO_IOMAP=all
out=$(mktemp)
passed=0 failed=0
sql() { psql -qAt -h localhost -U batch batch -c "$1"; }
tasks() { sql "SELECT task_name, status, start_time::date = current_date, end_time::date = current_date FROM batch_tasktrack ORDER BY 1"; }
proc() { sql "SELECT proc_id, current_task_name FROM batch_proctrack"; }
# Workflow wf: task a IN_PROGRESS, task b PENDING, current task a.
reset() {
    sql "DELETE FROM batch_proctrack; DELETE FROM batch_tasktrack;
         INSERT INTO batch_proctrack VALUES ('wf', 0, 'a');
         INSERT INTO batch_tasktrack (workflow_name, task_name, status) VALUES ('wf', 'a', 'IN_PROGRESS'), ('wf', 'b', 'PENDING')"
}
# mono is started from this shell, so the program's parent is $$.
run() { mono bin/Debug/net48/BatchSetCurrentTask.exe "$@" >"$out"; status=$?; }
check() {
    if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); printf 'FAIL %s\n  expected: %s\n  got:      %s\n' "$1" "$2" "$3"; fi
}
before=$'a|IN_PROGRESS||\nb|PENDING||'

reset; run batch localhost/batch wf b
check "set task: output" "Current task set [wf/b]" "$(cat "$out")"
check "set task: exit" 40 $status
check "set task: tasks" $'a|COMPLETED||t\nb|IN_PROGRESS|t|' "$(tasks)"
check "set task: proctrack" "$$|b" "$(proc)"

reset; run batch localhost/batch wf
check "no task: output" "Current task set [wf/]" "$(cat "$out")"
check "no task: rows" $'a|COMPLETED||t\nb|PENDING||\n'"$$|" "$(tasks; proc)"

run batch localhost/batch
check "missing argument: output" "Usage: [user] [data source] [workflow name] [task name]" "$(cat "$out")"
check "missing argument: exit" 214 $status

reset; run batch localhost/batch wf zz
check "unknown task: output" $'Unknown Task Name\nCannot set current task [wf/zz]' "$(cat "$out")"
check "unknown task: exit" 215 $status
check "unknown task: rolled back" "$before"$'\n0|a' "$(tasks; proc)"

reset; sql "DELETE FROM batch_proctrack"; run batch localhost/batch wf b
check "unknown workflow: output" $'Unknown Workflow Name\nCannot set current task [wf/b]' "$(cat "$out")"
check "unknown workflow: rolled back" "$before" "$(tasks)"

reset; run batch localhost/nosuchdb wf b
check "unknown database: output" "Cannot set current task [wf/b]" "$(tail -n 1 "$out")"
check "unknown database: exit" 215 $status

run nobody localhost/batch wf b
check "unknown login: output" $'No password for key nobody\nCannot set current task [wf/b]' "$(cat "$out")"
check "unknown login: exit" 215 $status

rm -f "$out"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
